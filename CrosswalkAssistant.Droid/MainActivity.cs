/*
 * Starts the Forms app on Android. It registers the platform services in the app's container once
 * per process, builds the container, subscribes to view-model and page messages, and loads App,
 * opening on the stop page when launched with the cross-road action. Recording messages drive the
 * shared camera service, and page messages set the requested screen orientation. OnDestroy removes
 * each of the seven subscriptions that SubscribeToAppMessages adds, so a destroyed activity no
 * longer receives them.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Camera2;
using Android.OS;
using CrosswalkAssistant.Droid.Services;
using CrosswalkAssistant.Media;
using CrosswalkAssistant.Services;
using CrosswalkAssistant.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CrosswalkAssistant.Droid
{
    /// <summary>
    /// The listed configuration changes are handled by the running activity instead of recreating
    /// it, so rotating the device does not run OnCreate again.
    /// </summary>
    [Activity(Label = "Crosswalk Assistant", Icon = "@drawable/icon", MainLauncher = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    [IntentFilter(new[] { CustomActions.CrossRoad }, Categories = new[] { Intent.CategoryDefault })]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// One camera service per process: the app's container is built once and keeps the first one registered.
        /// </summary>
        private static CameraService _cameraService;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Gives Xamarin.Essentials this activity; DisplayService later reads the window
            // through Platform.CurrentActivity.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            // The static field outlives the activity, so a new activity in the same process skips
            // registration and reuses the same camera service, which the message handlers below
            // also use.
            if (_cameraService == null)
            {
                _cameraService = new CameraService(LensFacing.Back);
                App.RegisterInstance<ICameraService>(_cameraService);
                App.RegisterType<IVolumeService, VolumeService>();
                App.RegisterType<IDisplayService, DisplayService>();
                App.RegisterType<IAccessibilityManager, AccessibilityManager>();
            }
            // Runs on every OnCreate, after any registrations and before App is constructed below.
            App.BuildContainerWithRegistrationsMade();

            SubscribeToAppMessages();
            // Only a launch with the CrossRoad action passes "StopPage"; any other action, or a
            // null intent, passes an empty string.
            LoadApplication(new App(Intent?.Action == CustomActions.CrossRoad ? "StopPage" : ""));
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<ViewModel, DisplayRotation>(this, "StartVideoRecord");
            MessagingCenter.Unsubscribe<ViewModel, DisplayRotation>(this, "ReStartVideoRecord");
            MessagingCenter.Unsubscribe<ViewModel>(this, "StopVideoRecord");
            MessagingCenter.Unsubscribe<StopPage>(this, "AllowLandscape");
            MessagingCenter.Unsubscribe<StopPage>(this, "PreventLandscape");
            MessagingCenter.Unsubscribe<PlayVideoPage>(this, "AllowFullSensor");
            MessagingCenter.Unsubscribe<PlayVideoPage>(this, "PreventLandscape");
            base.OnDestroy();
        }

        private void SubscribeToAppMessages()
        {
            MessagingCenter.Subscribe<ViewModel, DisplayRotation>(this, "StartVideoRecord",
                (sender, rotation) => _cameraService.StartRecording(false, rotation));
            MessagingCenter.Subscribe<ViewModel, DisplayRotation>(this, "ReStartVideoRecord",
                (sender, rotation) => _cameraService.ReStartRecording(rotation));
            MessagingCenter.Subscribe<ViewModel>(this, "StopVideoRecord", sender => _cameraService.StopRecording());
            // Sensor lets the sensor pick among the usual orientations, while FullSensor (below)
            // also allows all four rotations; both PreventLandscape messages, from either page, go
            // back to Portrait.
            MessagingCenter.Subscribe<StopPage>(this, "AllowLandscape", sender => RequestedOrientation = ScreenOrientation.Sensor);
            MessagingCenter.Subscribe<StopPage>(this, "PreventLandscape", sender => RequestedOrientation = ScreenOrientation.Portrait);
            MessagingCenter.Subscribe<PlayVideoPage>(this, "AllowFullSensor", sender => RequestedOrientation = ScreenOrientation.FullSensor);
            MessagingCenter.Subscribe<PlayVideoPage>(this, "PreventLandscape", sender => RequestedOrientation = ScreenOrientation.Portrait);
        }
    }
}
