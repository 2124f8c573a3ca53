/*
 * Lists the recorded video files in the camera service's records directory as rows on this page,
 * newest first, and lets the user play one, delete one or delete them all. Loading runs on a
 * worker thread that reads each file's media duration. Each change to the Records collection or
 * the IsLoading flag is sent to the main thread through the dispatcher. OnAppearing restarts
 * loading every time the page is shown. The system back button, the page's back button and, on iOS
 * only, a swipe all fade the list out and then replace the main page with a new MainPage inside a
 * NavigationPage.
 */
using System;
using System.Threading.Tasks;
using System.Globalization;
using System.Linq;
using System.Threading;
using CrosswalkAssistant.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CrosswalkAssistant.Media;
using CrosswalkAssistant.Utils;
using Xamarin.Essentials;
using Plugin.SimpleAudioPlayer;


namespace CrosswalkAssistant {
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class RecordsPage : ContentPageBase {
    public RecordsPageModel PageModel { get; set; } = new RecordsPageModel();
    public CultureInfo CurrentCulture { get; set; } = Thread.CurrentThread.CurrentUICulture;

    /// <summary>
    /// The page model is set as the binding context before the XAML elements are built, so their
    /// bindings see it from the start.
    /// </summary>
    public RecordsPage () {
      BindingContext = PageModel;

      InitializeComponent ();
    }


    protected override async void OnAppearing () {
      base.OnAppearing ();

      await InitRecordsList ();
    }


    /// <summary>
    /// If the directory is missing or empty, the list fades in with no rows. Otherwise the old rows
    /// are cleared and a row is queued for each file as its metadata is read. Any exception is
    /// swallowed, so an exception before the last dispatch leaves IsLoading true.
    /// </summary>
    async Task InitRecordsList () {
      PageModel.IsLoading = true;

      await Task.Run (async () => {
        try {
          var outDir = DependencyService.Resolve<ICameraService> ()?.GetRecordsDirectory ();
          var imageSvc = DependencyService.Resolve<IImageService> ();

          if (outDir == null || !outDir.GetFiles ().Any ()) {
            Dispatcher.BeginInvokeOnMainThread (() => {
              RecordsList.FadeTo (1d, 200, Easing.CubicOut);
              PageModel.IsLoading = false;
            });
          }
          else {
            Dispatcher.BeginInvokeOnMainThread (() => {
              PageModel.Records.Clear ();
            });

            // The worker thread polls every 25 ms until the page is visible, without blocking the
            // UI thread.
            while (!IsVisible) {
              Thread.Sleep (25);
            }

            Dispatcher.BeginInvokeOnMainThread (() => {
              RecordsList.FadeTo (1d, 200, Easing.CubicOut);
            });

            var orderedByCreationFiles = outDir.GetFiles ().OrderByDescending (fi => fi.CreationTime);

            foreach (var f in orderedByCreationFiles) {
              var thumbnailImgSrc = ImageSource.FromFile ("video_placeholder.png");
              // MinValue marks an unknown duration. Its TotalMilliseconds is negative, so
              // DurationString ends up empty, and an extraction failure leaves both the
              // placeholder and this value.
              var duration = TimeSpan.MinValue;

              try {
                var info = await MediaManager.CrossMediaManager.Current.Extractor.CreateMediaItem (f);

                if (DeviceInfo.Platform == DevicePlatform.Android) {
                  // On Android a clip shorter than 200 ms gets no row at all; for example, a 150
                  // ms file is skipped.
                  if (info.Duration.TotalMilliseconds < 200)
                    continue;
                }

                duration = info.Duration;
              }
              catch {
              }

              var record = new RecordsPageModel.Record {
                File = f,
                Thumbnail = thumbnailImgSrc,
                Title = f.CreationTime.ToString ("G", CurrentCulture),
                DateString = f.CreationTime.ToString ("d", CurrentCulture),
                TimeString = f.CreationTime.ToString ("t", CurrentCulture),
                DurationString = duration.TotalMilliseconds > 0 ? duration.ToString ("g", CurrentCulture) : string.Empty
              };

              Dispatcher.BeginInvokeOnMainThread (() => {
                PageModel.Records.Add (record);
              });
            }

            Dispatcher.BeginInvokeOnMainThread (() => {
              PageModel.IsLoading = false;
            });
          }
        }
        catch { }
      });
    }

    ///<inheritdoc/>

    protected override bool OnBackButtonPressed () {
      // The 150 ms fade and the 130 ms delay make the page swap happen near the end of the fade.
      // Returning true stops the platform's default back handling.
      RecordsList.FadeTo (0, 150, Easing.CubicOut);

      Task.Delay (130).ContinueWith (t => {
        Dispatcher.BeginInvokeOnMainThread (() => {
          Application.Current.MainPage = new NavigationPage (new MainPage ());
        });
      });

      return true;
    }


    public async void DeleteAll_OnClicked (object sender, EventArgs e) {
      await (sender as Xamarin.Forms.Label)?.ScaleTo (0.9, 10);
      var response = await DisplayAlert (Properties.Resources.DeleteAllRecordsLabel, Properties.Resources.SureToDeleteAllRecordsMessage, Properties.Resources.Yes, Properties.Resources.No);
      await (sender as Xamarin.Forms.Label)?.ScaleTo (1, 10);

      if (response) {
        PageModel.IsLoading = true;

        await Task.Run (() => {
          try {
            // The snapshot lets rows be removed while the loop runs. A failing delete ends the
            // loop and leaves the remaining rows, but IsLoading is still reset afterwards.
            var recordsToDelete = PageModel.Records.ToArray ();

            foreach (var recordToDelete in recordsToDelete) {
              recordToDelete.File.Delete ();
              Dispatcher.BeginInvokeOnMainThread (() => PageModel.Records.Remove (recordToDelete));
            }
          }
          catch { }

          Dispatcher.BeginInvokeOnMainThread (() => {
            PageModel.IsLoading = false;
          });
        });
      }
    }


    /// <summary>
    /// Called when ImageButtons fired the Clicked Event.
    /// </summary>
    ///
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event information.</param>

    public async void DeleteButton_OnClicked (object sender, EventArgs e) {
      await (sender as ImageButton)?.ScaleTo (0.9, 10);
      var response = await DisplayAlert (Properties.Resources.DeleteVideoRecordLabel, Properties.Resources.SureToDeleteSelectedRecordMessage, Properties.Resources.Yes, Properties.Resources.No);

      if (response) {
        // The row's Record is the button's binding context.
        var recordToDelete = (sender as ImageButton)?.BindingContext as RecordsPageModel.Record;
        recordToDelete.File.Delete ();
        PageModel.Records.Remove (recordToDelete);
      }

      // The button scales back whether or not the user confirmed.
      await (sender as ImageButton)?.ScaleTo (1, 10);
    }


    public async void OnFileRecordTapped (object sender, EventArgs args) {
      await (sender as Grid)?.ScaleTo (0.9, 10);
      // The record arrives as the tap's parameter. When it is null, an alert is shown and the
      // method returns without scaling the grid back.
      var record = ((args as TappedEventArgs)?.Parameter as RecordsPageModel.Record);

      if (record == null) {
        await DisplayAlert (Properties.Resources.VideoFileNotFoundLabel, Properties.Resources.VideoFileCorruptedMessage, "OK");
        return;
      }
      else {
        // The player replaces the main page rather than being pushed onto a navigation stack.
        Application.Current.MainPage = new PlayVideoPage (record.File);
      }

      await (sender as Grid)?.ScaleTo (1, 10);
    }


    void Button_OnClicked (object sender, EventArgs e) {
      OnBackButtonPressed ();
    }


    void SwipeGestureRecognizer_OnSwiped (object sender, SwipedEventArgs e) {
      // On other platforms the swipe does nothing.
      if (Device.RuntimePlatform == Device.iOS) {
        OnBackButtonPressed ();
      }
    }
  }
}
