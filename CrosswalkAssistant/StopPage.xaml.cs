/*
 * Shows a full-screen signal that alternates between two configured colours on a timer. The camera
 * flash, optional sound, video recording and location reports run alongside it. The constructor
 * reads settings and resolves the platform services, then starts a background task that launches a
 * repeating timer. Each tick swaps colour and label visibility, switches the flash and re-sends
 * crossing coordinates. The timer and the two teardown paths (back/tap and disappearing) share one
 * cancellation source, so cancelling it stops the timer at its next tick. OnAppearing raises
 * brightness and volume and subscribes to rotation changes, and the teardown paths revert them.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CrosswalkAssistant.Enums;
using CrosswalkAssistant.Media;
using CrosswalkAssistant.Services;
using CrosswalkAssistant.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CrosswalkAssistant.Properties;

namespace CrosswalkAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StopPage : ContentPageBase
    {
        /// <summary>
        /// Created once in the constructor and cancelled by both teardown paths; the timer callback
        /// polls it to stop itself.
        /// </summary>
        private CancellationTokenSource _cancellation;
        private readonly ICameraService _cameraService;
        private readonly ILocationService _locationService;
        private readonly IVolumeService _volumeService;
        private readonly IDisplayService _displayService;
        private readonly bool _runFromWidget;
        public StopPageModel PageModel { get; set; } = new StopPageModel();
        public SettingsPageModel SettingsModel { get; set; } = new SettingsPageModel();
        protected MediaPlayer MediaPlayer { get; set; } = new MediaPlayer();
        /// <summary>
        /// The 500 ms initializer is replaced in the constructor by a value derived from the stored
        /// blinking interval.
        /// </summary>
        private readonly TimeSpan _defaultTimespan = new TimeSpan(0, 0, 0, 0, 500);

        public StopPage(bool runFromWidget = false)
        {
            _runFromWidget = runFromWidget;
            InitializeComponent();
            BindingContext = PageModel;
            PageModel.ReadStoredSettingsAndAskLocationPermission();
            SettingsModel.ReadStoredSettings();
            // Each tick shows one colour, so a tick lasts half the interval and a full two-colour
            // cycle lasts the whole interval; a setting of 2 gives 2 / 2 * 1000 = 1000 ms ticks.
            _defaultTimespan = new TimeSpan(0, 0, 0, 0, (int)(SettingsModel.BlinkingInterval / 2 * 1000));
            PageModel.BackColor = SettingsModel.Color1;
            PageModel.LabelVisibility = SettingsModel.Color1TextVisible;
            // The incremented counter is passed with every coordinate send below and on each timer
            // tick.
            SettingsModel.CrosswalkCounter += 1;
            _cancellation = new CancellationTokenSource();
            _cameraService = DependencyService.Resolve<ICameraService>();
            _locationService = DependencyService.Resolve<ILocationService>();
            _volumeService = DependencyService.Resolve<IVolumeService>();
            _displayService = DependencyService.Resolve<IDisplayService>();
            if (PageModel.LocationSetting != TriStatePreferenceValue.Disabled)
            {
                _locationService.SendRoadCrossingCoordinates(SettingsModel.CrosswalkCounter);
            }
            Task.Run(() =>
            {
                // Captured locally so the timer closure keeps checking this exact source.
                var cts = _cancellation;
                if (cts.IsCancellationRequested) return;
                // The page starts on Color1, so the flash starts on to match it.
                TriggerFlash(true);
                // Returning true schedules the next tick; returning false ends the timer for good.
                Device.StartTimer(_defaultTimespan, () =>
                {
                    // If cancel is requested (OnDisappearing has been called), stop the timer. 
                    if (cts.IsCancellationRequested)
                    {
                        _locationService.RemoveRoadCrossingCoordinates();
                        return false;
                    }
                    if (PageModel.LocationSetting != TriStatePreferenceValue.Disabled)
                    {
                        _locationService.SendRoadCrossingCoordinates(SettingsModel.CrosswalkCounter);
                    }
                    Device.InvokeOnMainThreadAsync(() =>
                    {
                        // If Color1 and Color2 are equal, the background never visibly changes and
                        // the flash stays on every tick.
                        PageModel.BackColor = PageModel.BackColor == SettingsModel.Color1 ? SettingsModel.Color2 : SettingsModel.Color1;
                        PageModel.LabelVisibility = PageModel.BackColor == SettingsModel.Color1 ? SettingsModel.Color1TextVisible : SettingsModel.Color2TextVisible;
                        // The flash is lit exactly while Color1 is showing.
                        TriggerFlash(PageModel.BackColor == SettingsModel.Color1);
                    });
                    return true;
                });
                if (PageModel.SoundSetting == TriStatePreferenceValue.Auto)
                {
                    MediaPlayer.StartMedia();
                }
                if (PageModel.CameraSetting == TriStatePreferenceValue.Auto)
                {
                    TriggerVideoCapture(true);
                }
            });
        }

        /// <summary>
        /// Only landscape rotations are acted on, and recording restarts only when the rotation
        /// actually differs from the stored one; portrait changes are ignored.
        /// </summary>
        public void MainDisplayInfoChangedHandler(object sender, DisplayInfoChangedEventArgs args)
        {
            switch (args.DisplayInfo.Rotation)
            {
                case DisplayRotation.Rotation90:
                case DisplayRotation.Rotation270:
                    if (CurrentRotation != args.DisplayInfo.Rotation)
                    {
                        CurrentRotation = args.DisplayInfo.Rotation;
                        PageModel.ReStartRecordingCommand.Execute(CurrentRotation);
                    }
                    break;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; it does nothing unless a camera is available and
        /// the camera setting is Auto, and any exception becomes an alert instead of propagating.
        /// </summary>
        private async void TriggerFlash(bool on)
        {
            if (PageModel.IsCameraAvailable && PageModel.CameraSetting == TriStatePreferenceValue.Auto)
            {
                try
                {
                    _cameraService.TriggerFlash(on);
                }
                catch (FeatureNotSupportedException ex)
                {
                    await ShowAlert(ex.Message);
                }
                catch (PermissionException ex)
                {
                    await ShowAlert(ex.Message);
                }
                catch (Exception ex)
                {
                    await ShowAlert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Starting is marshalled to the main thread because the constructor's background task
        /// calls it; storing the rotation first gives the rotation handler a baseline to compare
        /// against.
        /// </summary>
        private void TriggerVideoCapture(bool start)
        {
            if (start)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CurrentRotation = DeviceDisplay.MainDisplayInfo.Rotation;
                    PageModel.StartRecordingCommand.Execute(CurrentRotation);
                });
            }
            else
            {
                PageModel.StopRecordingCommand.Execute(null);
            }
        }

        /// <summary>
        /// Tapping the page runs the same teardown as the back button.
        /// </summary>
        private void View_OnTapped(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        public void GoBackToMainPage()
        {
            OnBackButtonPressed();
        }

        /// <summary>
        /// Cancelling first stops the next tick from turning the flash back on after it is switched
        /// off below.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _cancellation.Cancel();
            TriggerFlash(false);
            MediaPlayer.StopMedia();
            TriggerVideoCapture(false);
            _displayService.RevertBrightnessLevel();
            _volumeService.RevertVolumeLevel();
            if (!_runFromWidget)
            {
                _locationService.RemoveRoadCrossingCoordinates();
                // Replacing MainPage rebuilds navigation from a fresh MainPage instead of popping
                // this page.
                Application.Current.MainPage = new NavigationPage(new MainPage());
                MessagingCenter.Send(this, "PreventLandscape");
                // Must return true to prevent pop
                return true;
            }
            else
            {
                // Waits for the coordinates to be removed before the window is closed, so the
                // removal is not cut short.
                _locationService.RemoveRoadCrossingCoordinates().Wait();
                MessagingCenter.Send(this, "PreventLandscape");
                Process.GetCurrentProcess().CloseMainWindow();
                return false;
            }
        }

        /// <summary>
        /// Repeats the back-button teardown for any other way of leaving the page, and also
        /// unsubscribes the rotation handler added in OnAppearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            _cancellation.Cancel();
            _locationService.RemoveRoadCrossingCoordinates();
            DeviceDisplay.MainDisplayInfoChanged -= MainDisplayInfoChangedHandler;
            TriggerFlash(false);
            MediaPlayer.StopMedia();
            TriggerVideoCapture(false);
            MessagingCenter.Send(this, "PreventLandscape");
            _displayService.RevertBrightnessLevel();
            _volumeService.RevertVolumeLevel();
            base.OnDisappearing();
        }

        public async Task ShowAlert(string message)
        {
            // The title comes from the localized resources; the message is the caught exception's
            // text.
            await DisplayAlert(Properties.Resources.OoopsMessage, message, "OK");
        }

        /// <summary>
        /// Volume is raised only when sound is set to Auto, while brightness is always raised; both
        /// are reverted by the teardown paths.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            DeviceDisplay.MainDisplayInfoChanged += MainDisplayInfoChangedHandler;
            MessagingCenter.Send(this, "AllowLandscape");
            _displayService.SetBrightnessToMaxLevel();
            if (PageModel.SoundSetting == TriStatePreferenceValue.Auto)
            {
                _volumeService.SetVolumeToMaxLevel();
            }
        }
    }
}
