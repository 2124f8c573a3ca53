/*
 * Base view model for the camera, sound and location settings bound by the UI. It saves each
 * setting change to Preferences and turns media and recording commands into MediaPlayer calls or
 * MessagingCenter messages. ReadStoredSettingsAndAskLocationPermission restores the stored
 * settings, asks for location and flashlight permissions, and then calls the subclass's
 * ReadStoredSettings. The image-name properties are derived from the settings and are re-announced
 * when those change.
 */
using CrosswalkAssistant.Enums;
using CrosswalkAssistant.Media;
using CrosswalkAssistant.Properties;
using CrosswalkAssistant.Utils;
using Plugin.Media;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace CrosswalkAssistant.ViewModels
{
    public abstract class ViewModel : BaseModel
    {
        private TriStatePreferenceValue _cameraSetting;
        private bool _isRecordsOn;
        private TriStatePreferenceValue _soundSetting;

        public MediaPlayer MediaPlayer { get; set; } = new MediaPlayer();

        public ICommand StartMediaCommand { get; set; }
        public ICommand StopMediaCommand { get; set; }

        public ICommand StartRecordingCommand { get; set; }

        public Command<DisplayRotation> ReStartRecordingCommand { get; set; }
        public ICommand StopRecordingCommand { get; set; }

        private bool _isCameraAvailable = true;
        /// <summary>
        /// Read from the media plugin each time: true only when a camera exists and video capture
        /// is supported.
        /// </summary>
        public bool IsCameraAvailable => CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported;

        public TriStatePreferenceValue CameraSetting
        {
            get => _cameraSetting;
            set
            {
                // The comparison is with the stored value, so setting On while Auto is stored
                // still runs the permission path.
                if (value == _cameraSetting)
                    return;
                SetCameraSetting();

                // The permission request is awaited, not blocked on: it needs the main thread that
                // sets this property, so the setting changes when the user has answered.
                async void SetCameraSetting()
                {
                    // On and Auto are both stored as Auto once camera and microphone are granted,
                    // so this setter never stores On. A refusal stores Off.
                    if (value is TriStatePreferenceValue.Auto or TriStatePreferenceValue.On)
                    {
                        if (await Utils.Utils.CheckAndRequestAllPermissionsGranted(new BasePermission[] { new Camera(), new Microphone() }))
                            _cameraSetting = TriStatePreferenceValue.Auto;
                        else
                        {
                            _cameraSetting = TriStatePreferenceValue.Off;
                        }
                    }
                    else
                    {
                        _cameraSetting = TriStatePreferenceValue.Off;
                    }

                    // These notifications fire only after the permission answer, because the
                    // setter returns at the first await.
                    OnPropertyChanged(nameof(CameraSetting));
                    OnPropertyChanged(nameof(CameraImage));
                    OnPropertyChanged("IsCameraAuto");

                    // The enum name is saved, and ReadStoredSettingsAndAskLocationPermission
                    // parses it back with Enum.Parse.
                    Preferences.Set("VideoCapture", _cameraSetting.ToString());
                }
            }
        }

        public bool IsRecordsOn
        {
            get => _isRecordsOn;
            set
            {
                if (_isRecordsOn != value)
                {
                    _isRecordsOn = value;
                    OnPropertyChanged(nameof(IsRecordsOn));
                    OnPropertyChanged(nameof(RecordsImage));
                }
            }
        }

        public TriStatePreferenceValue SoundSetting
        {
            get => _soundSetting;
            set
            {
                if (_soundSetting != value)
                {
                    _soundSetting = value;
                    OnPropertyChanged(nameof(SoundSetting));
                    OnPropertyChanged(nameof(SoundImage));
                    OnPropertyChanged("IsSoundAuto");

                    Preferences.Set("Sound", _soundSetting.ToString());
                }
            }
        }

        /// <summary>
        /// Defaults to Auto, whereas the stored camera and sound values default to Off.
        /// </summary>
        private TriStatePreferenceValue _locationSetting = TriStatePreferenceValue.Auto;

        public TriStatePreferenceValue LocationSetting
        {
            get => _locationSetting;
            set
            {
                if (_locationSetting != value)
                {
                    _locationSetting = value;

                    OnPropertyChanged(nameof(LocationSetting));
                    Preferences.Set("LocationPublish", _locationSetting.ToString());
                }
            }
        }

        /// <summary>
        /// On gives camera_on.png, Auto gives camera_on_auto.png and Off gives phone.png.
        /// </summary>
        public string CameraImage => (CameraSetting is TriStatePreferenceValue.On ?
                                         "camera_on" :
                                         CameraSetting is TriStatePreferenceValue.Auto ? "camera_on_auto" : "phone") + ".png";
        public string RecordsImage => "records_" + (IsRecordsOn ? "on" : "off") + ".png";
        /// <summary>
        /// For example, Auto yields sound_on_auto.png and Off yields sound_off.png.
        /// </summary>
        public string SoundImage => "sound_" + (SoundSetting is TriStatePreferenceValue.On ?
                                      "on" :
                                      SoundSetting is TriStatePreferenceValue.Auto ? "on_auto" : "off") + ".png";

        protected abstract void ReadStoredSettings();

        protected ViewModel()
        {
            // Runs only when sound is not Off. Because TriggerMedia toggles, executing it a second
            // time stops the sound.
            StartMediaCommand = new Command(() =>
            {
                if (SoundSetting != TriStatePreferenceValue.Off)
                    MediaPlayer.TriggerMedia();
            });

            StopMediaCommand = new Command(() =>
            {
                MediaPlayer.StopMedia();
            });

            StartRecordingCommand = new Command<DisplayRotation>(param =>
            {
                // Recording is left to subscribers of these messages; the display rotation travels
                // as the message argument.
                MessagingCenter.Send(this, "StartVideoRecord", param);
            });

            ReStartRecordingCommand = new Command<DisplayRotation>(param =>
            {
                MessagingCenter.Send(this, "ReStartVideoRecord", param);
            });

            StopRecordingCommand = new Command(() =>
            {
                MessagingCenter.Send(this, "StopVideoRecord");
            });
        }

        /// <summary>
        /// Sets only the two media commands; the recording commands stay null.
        /// </summary>
        protected ViewModel(ICommand startMediaCommand, ICommand stopMediaCommand)
        {
            StartMediaCommand = startMediaCommand;
            StopMediaCommand = stopMediaCommand;
        }

        public async void ReadStoredSettingsAndAskLocationPermission()
        {
            // Assigning through the setter re-runs the camera permission check for a stored On or
            // Auto. Enum.Parse throws if the stored text is not an enum name.
            CameraSetting = (TriStatePreferenceValue)Enum.Parse(typeof(TriStatePreferenceValue), Preferences.Get("VideoCapture", TriStatePreferenceValue.Off.ToString()));
            SoundSetting = (TriStatePreferenceValue)Enum.Parse(typeof(TriStatePreferenceValue), Preferences.Get("Sound", TriStatePreferenceValue.Off.ToString()));

            var locationPermissionStatus = await Utils.Utils.CheckAndRequestPermissionAsync(new LocationWhenInUse());
            LocationSetting = (TriStatePreferenceValue)Enum.Parse(typeof(TriStatePreferenceValue), Preferences.Get("LocationPublish", TriStatePreferenceValue.Auto.ToString()));
            // Without location permission the setting is forced to Off; with it, a stored On is
            // lowered to Auto. Each assignment is saved through the setter.
            if (locationPermissionStatus != PermissionStatus.Granted)
            {
                LocationSetting = TriStatePreferenceValue.Off;
            }
            else if (LocationSetting == TriStatePreferenceValue.On)
            {
                LocationSetting = TriStatePreferenceValue.Auto;
            }

            await Utils.Utils.CheckAndRequestPermissionAsync(new Permissions.Flashlight());
            // Subclass settings load last, after every permission prompt has been answered.
            ReadStoredSettings();
        }

        public void WritePreferences()
        {
            Preferences.Set("Sound", SoundSetting.ToString());
            Preferences.Set("VideoCapture", CameraSetting.ToString());
            // Saves the current value of each of the three settings under the same keys their
            // setters use.
            Preferences.Set("LocationPublish", _locationSetting.ToString());
        }
    }
}
