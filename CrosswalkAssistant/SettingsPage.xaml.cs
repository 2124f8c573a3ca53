/*
 * Shows the app's settings, bound to a page model that reloads stored settings each time the page
 * appears. Every way back (the hardware back button, the on-screen back button, or a swipe on iOS)
 * goes through OnBackButtonPressed. That method fades the page out and then swaps in a new
 * MainPage.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using AiForms.Renderers;
using CrosswalkAssistant.Properties;
using CrosswalkAssistant.ViewModels;
using MediaManager;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace CrosswalkAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPageBase
    {
        public SettingsPageModel PageModel { get; set; } = new SettingsPageModel();

        // hacky trick to get current language
        public CultureInfo CurrentCulture { get; set; } = Thread.CurrentThread.CurrentUICulture;

        public SettingsPage()
        {
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against the page model when they are created.
            BindingContext = PageModel;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            InitSettings();
        }

        private void InitSettings()
        {
            // This runs on every appearance, so the values shown match what is in storage.
            PageModel.ReadStoredSettings();
        }

        protected override bool OnBackButtonPressed()
        {
            // FadeTo is not awaited, so the 130 ms delay starts the page swap just before the 150
            // ms fade ends.
            Settings.FadeTo(0, 150, Easing.CubicOut);
            Task.Delay(130)
                .ContinueWith((t) =>
                {
                    // ContinueWith runs on a thread-pool thread, so the page change is sent back
                    // to the main thread.
                    Dispatcher.BeginInvokeOnMainThread(() =>
                    {
                        // This replaces the whole main page instead of popping, so the navigation
                        // stack starts fresh.
                        Application.Current.MainPage = new NavigationPage(new MainPage());
                    });
                });
            
            // Returning true marks the back press as handled, which stops the platform's default
            // back navigation.
            return true;
        }

        #region Events

        private void BackButton_OnClicked(object sender, EventArgs e)
        {
            this.OnBackButtonPressed();
        }

        private void SwipeGestureRecognizer_OnSwiped(object sender, SwipedEventArgs e)
        {
            // On other platforms the swipe is ignored.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                OnBackButtonPressed();
            }
        }

        #endregion
    }
}
