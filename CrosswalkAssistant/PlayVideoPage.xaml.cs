/*
 * Plays one video file in a full page through the shared CrossMediaManager player. The constructor
 * stores the file on the view model, OnAppearing starts playback, and OnDisappearing stops the
 * player. While the page is showing, a display-change handler switches the aspect mode with each
 * rotation. Both back paths, the hardware back button and the on-page button, replace the main
 * page with a RecordsPage and send "PreventLandscape".
 */
using CrosswalkAssistant.ViewModels;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CrosswalkAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayVideoPage : ContentPageBase
    {
        public PlayVideoModel PageModel { get; set; } = new PlayVideoModel();

        public PlayVideoPage(FileInfo fileToPlay)
        {
            // The binding context is set before InitializeComponent, so XAML bindings resolve
            // against PageModel from the start.
            BindingContext = PageModel;
            PageModel.FileToPlay = fileToPlay;

            InitializeComponent();
        }

        public void MainDisplayInfoChangedHandler(object sender,
        DisplayInfoChangedEventArgs args)
        {
            // Sideways rotations use aspect mode None. Rotation0 and Rotation180 go back to
            // AspectFit.
            if (args.DisplayInfo.Rotation == DisplayRotation.Rotation90 ||
                args.DisplayInfo.Rotation == DisplayRotation.Rotation270)
            {
                MediaManager.CrossMediaManager.Current.MediaPlayer.VideoAspect = MediaManager.Video.VideoAspectMode.None;
            }
            else
            {
                MediaManager.CrossMediaManager.Current.MediaPlayer.VideoAspect = MediaManager.Video.VideoAspectMode.AspectFit;
            }

            CurrentRotation = args.DisplayInfo.Rotation;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This subscription is removed in OnDisappearing, so the static event stops calling
            // this page once it leaves the screen.
            DeviceDisplay.MainDisplayInfoChanged += MainDisplayInfoChangedHandler;

            MessagingCenter.Send(this, "AllowFullSensor");

            MediaManager.CrossMediaManager.Current.Play(PageModel.FileToPlay);

            MediaManager.CrossMediaManager.Current.MediaPlayer.AutoAttachVideoView = true;
            MediaManager.CrossMediaManager.Current.MediaPlayer.ShowPlaybackControls = true;
            // AspectFit is applied whatever the current rotation is. Only later display changes
            // switch it.
            MediaManager.CrossMediaManager.Current.MediaPlayer.VideoAspect = MediaManager.Video.VideoAspectMode.AspectFit;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            DeviceDisplay.MainDisplayInfoChanged -= MainDisplayInfoChangedHandler;

            MediaManager.CrossMediaManager.Current.MediaPlayer.Stop();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so only this navigation takes place.
            Application.Current.MainPage = new RecordsPage();
            MessagingCenter.Send(this, "PreventLandscape");
            return true;
        }

        private void Button_OnClicked(object sender, EventArgs e)
        {
            // Reuses the back-button path, so both routes navigate and send the same message.
            OnBackButtonPressed();
        }
    }
}
