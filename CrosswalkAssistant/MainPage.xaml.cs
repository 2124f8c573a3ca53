/*
 * Code-behind for the main page: it binds a MainPageModel and routes button taps to other pages by
 * replacing Application.Current.MainPage. Stored settings are read in the constructor and again
 * each time the page appears. On appearing, it sets the records button state, may fetch the device
 * location, and then enables the stop button on the main thread. Preferences are saved when the
 * page disappears and when back is pressed; back also clears road-crossing coordinates and quits
 * the app. A background routine can write first-frame thumbnails of mp4 records into a cache
 * folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CrosswalkAssistant.Extensions;
using CrosswalkAssistant.Media;
using CrosswalkAssistant.Services;
using CrosswalkAssistant.Utils;
using CrosswalkAssistant.ViewModels;
using MediaManager;
using MediaManager.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;
using Permissions = Xamarin.Essentials.Permissions;

namespace CrosswalkAssistant
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPageBase
    {
        /// <summary>
        /// Created during field initialization so it exists before the constructor sets it as
        /// BindingContext; assigning a new model later does not update BindingContext.
        /// </summary>
        public MainPageModel PageModel { get; set; } = new MainPageModel();

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            // The binding context is set before InitializeComponent, so the bindings on the XAML
            // elements resolve against this model.
            BindingContext = PageModel;
            PageModel.ReadStoredSettingsAndAskLocationPermission();
            InitializeComponent();
        }

        /// <summary>
        /// The token goes to Task.Run and GetStreamAsync but is not checked between files, so the
        /// loop itself is not stopped by cancellation. The inner catch skips one failing file; the
        /// outer catch swallows directory errors.
        /// </summary>
        private void StartBackgroundThumbnailsGeneration(CancellationToken cancellationToken = default)
        {
            Task.Run(async () =>
            {
                try
                {
                    var cameraService = DependencyService.Resolve<ICameraService>();
                    var recordsFolder = cameraService?.GetRecordsDirectory();
                    // Each thumbnail gets the same file name as its video, so the check below
                    // treats the name as the key.
                    var thumbnailsFolder = new DirectoryInfo(Path.Combine(FileSystem.CacheDirectory, "KORThumbs"));

                    if (!thumbnailsFolder.Exists) thumbnailsFolder.Create();
                    // This counts files of any type, but only mp4 files are processed below.
                    if (recordsFolder != null && recordsFolder.GetFiles().Length > 0)
                    {
                        // Newest recordings first, so recent clips get thumbnails before older
                        // ones.
                        var sorted = recordsFolder.GetFiles("*.mp4")
                            .OrderByDescending(fi => fi.CreationTime);
                        foreach (var file in sorted)
                        {
                            try
                            {
                                // A thumbnail is matched by name only, so a new video with an old
                                // file's name keeps the old thumbnail.
                                if (thumbnailsFolder.GetFiles(file.Name).Length > 0) continue;
                                var mediaItem = await CrossMediaManager.Current.Extractor.CreateMediaItem(file);
                                // A 150 ms clip is skipped and writes nothing, so it is checked
                                // again on every run.
                                if (mediaItem.Duration.TotalMilliseconds < 200) continue;
                                var image = await CrossMediaManager.Current.Extractor.GetVideoFrame(mediaItem,
                                    TimeSpan.FromSeconds(0));
                                // If ToImageSource does not return a StreamImageSource, the cast
                                // throws and the inner catch skips this file.
                                using var stream = await ((StreamImageSource)image.ToImageSource()).GetStreamAsync(cancellationToken);
                                if (stream != null)
                                {
                                    // Rewinds the stream so the copy starts at the first byte of
                                    // the image.
                                    stream.Position = 0;
                                    using var fileStream =
                                        File.Create(Path.Combine(thumbnailsFolder.FullName, file.Name));
                                    await stream.CopyToAsync(fileStream);
                                }
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Only ever sets IsRecordsOn to true. With a null directory, the null-conditional
        /// comparison is false and the state is left unchanged.
        /// </summary>
        private void InitRecordsButtonState()
        {
            try
            {
                var cameraService = DependencyService.Resolve<ICameraService>();
                var recordsFolder = cameraService?.GetRecordsDirectory();
                if (recordsFolder?.GetFiles().Length > 0)
                {
                    PageModel.IsRecordsOn = true;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitRecordsButtonState();
            // Not awaited: async void, so OnAppearing continues and focuses the stop button while
            // the location lookup runs.
            GetInitialLocation();
            BtnStop.Focus();
        }

        private async void GetInitialLocation()
        {
            try
            {
                PageModel.ReadStoredSettingsAndAskLocationPermission();
            }
            catch
            {
                // ignored
            }

            // The location is fetched only when the setting is Auto; Restricted is treated like
            // Granted.
            if (PageModel.LocationSetting == Enums.TriStatePreferenceValue.Auto)
            {
                try
                {
                    var status = await Utils.Utils.CheckPermissionAsync(new Permissions.LocationWhenInUse());
                    if (status == PermissionStatus.Granted || status == PermissionStatus.Restricted)
                    {
                        await DependencyService.Resolve<ILocationService>().GetDeviceLocation();
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // Runs after the location attempt whether it succeeded or not, since every failure
            // above is swallowed.
            Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                BtnStop.IsEnabled = true;
                BtnStop.Opacity = 1;
            });
        }

        /// <summary>
        /// Turns the flashlight on and straight off again for a brief flash.
        /// </summary>
        private async void TriggerBackFlashShortly()
        {
            await Flashlight.TurnOnAsync();
            await Flashlight.TurnOffAsync();
        }

        private async void ImageButton_OnClicked(object sender, EventArgs e)
        {
            // Resumes the location service before StopPage replaces this page.
            DependencyService.Resolve<ILocationService>()
                .ResumeService();
            Application.Current.MainPage = new StopPage(false);
        }
        
        private async void ShareButton_OnClicked(object sender, EventArgs e)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = GetAppStoreUri(),
                Title = Properties.Resources.AppName,
                Text = Properties.Resources.ShareAppMessage,
            });
        }

        private string GetAppStoreUri()
        {
            return "https://crosswalkassistant.evvotro.com/";
        }

        private void LikeButton_OnClicked(object sender, EventArgs e)
        {
            // Platforms other than Android and iOS do nothing on this tap.
            if (Device.RuntimePlatform == Device.Android)
            {
                Plugin.StoreReview.CrossStoreReview.Current.OpenStoreReviewPage(
                    "com.evvotro.crosswalkassistant");
            } 
            else if(Device.RuntimePlatform == Device.iOS)
            {
                Plugin.StoreReview.CrossStoreReview.Current.OpenStoreReviewPage("YOUR_APPSTORE_APP_ID");
            }
        }

        private void SettingsButton_OnClicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new SettingsPage();
        }

        private async void RecordsButton_OnClicked(object sender, EventArgs e)
        {  
            // Shrinks the tapped image to 90% over 10 ms as press feedback; it is restored at the
            // end.
            await ((Image)sender).ScaleTo(0.9, 10);
            var cameraService = DependencyService.Resolve<ICameraService>();
            var recordsFolder = cameraService?.GetRecordsDirectory();
            // A null directory gives null == 0, which is false, so RecordsPage opens even with no
            // folder.
            if (recordsFolder?.GetFiles().Length == 0)
            {
                await DisplayAlert(Properties.Resources.NoRecordsFoundLabel,
                    Properties.Resources.YouHaventRecordedAnythingMessage, "OK");
            }
            else
            {
                Application.Current.MainPage = new RecordsPage();
            }
            await ((Image)sender).ScaleTo(1, 10);
        }

        private void OpenTermsPage_OnClicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new TermsPage();
        }

        /// <inheritdoc />
        protected override void OnDisappearing()
        {
            // Also runs when navigation replaces MainPage, so settings are saved before leaving to
            // another page.
            PageModel.WritePreferences();
        }

        /// <inheritdoc />
        protected override bool OnBackButtonPressed()
        {
            PageModel.WritePreferences();
            // Wait blocks the UI thread until the coordinates are removed, so they are cleared
            // before Quit.
            DependencyService.Resolve<ILocationService>().RemoveRoadCrossingCoordinates().Wait();
            Application.Current.Quit();
            return false;
        }

        private void CameraImage_OnTapped(object sender, EventArgs e)
        {
            PageModel.IsCameraAuto = !PageModel.IsCameraAuto;
        }

        private void SoundImage_OnTapped(object sender, EventArgs e)
        {
            PageModel.IsSoundAuto = !PageModel.IsSoundAuto;
        }
    }
}
