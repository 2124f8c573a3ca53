using System.IO;
using System.Linq;
using System.Threading;
using Android.Media;
using Xamarin.Essentials;
using Xunit;

namespace CrosswalkAssistant.Tests
{
    public class ActivationTests : PhoneSession
    {
        /// <summary>
        /// Turns on video capture and auto sound, then taps BtnStop, so the returned screen is the
        /// activated stop page.
        /// </summary>
        string StartWithCameraAndSoundAuto()
        {
            LaunchAtMainPage();
            Do("tap phone");
            Do("tap sound_off");
            return Do("tap BtnStop");
        }

        [Fact]
        public void ActivationBlinksWhistlesRecordsAndATapStopsAllOfIt()
        {
            // Stored before the launch so that the stop page picks up this text, the text flag of
            // the second colour and the blinking interval.
            Preferences.Set("StopPageText", "WALK");
            Preferences.Set("Color2TextVisible", true);
            Preferences.Set("BlinkingInterval", 4f);
            var screen = StartWithCameraAndSoundAuto();
            Assert.Contains("[StopPage]", screen);
            Assert.Contains("background #FF0000", screen);
            Assert.Contains("\"WALK\"", screen);
            Assert.Contains("torch on | volume 15/15 | brightness 100% | sound whistle looping | recording ", screen);
            // A recording name is a date and time stamp followed by a sequence number; the first
            // activation gives -1, and CrosswalkCounter is then 1.
            Assert.Matches(@"recording \d{4}_\d\d_\d\d-\d\d_\d\d_\d\d-1\.mp4", screen);
            Assert.Equal(1L, Preferences.Get("CrosswalkCounter", 0L));
            // Still red after one wait and yellow after the second, which is the blink between the
            // two colours.
            Assert.Contains("background #FF0000", Do("wait 1"));
            Assert.Contains("background #FFFF00", Do("wait 1"));

            // Tapping the shown text stops everything, and the main page reports volume 7/15,
            // automatic brightness and no recording again.
            screen = Do("tap WALK");
            Assert.Contains("[MainPage]", screen);
            Assert.Contains("torch off | volume 7/15 | brightness auto | sound off | recording no", screen);
            // Stopping keeps the finished clip, so exactly one -1 file remains.
            Assert.Single(Directory.GetFiles(Records, "*-1.mp4"));
        }

        [Fact]
        public void LandscapeTurnsRestartTheRecordingIntoTheNextFileAndPortraitTurnsAreIgnored()
        {
            StartWithCameraAndSoundAuto();
            // A turn to 90 (landscape) starts file -2; the turn back to 0 (portrait) keeps -2; 270
            // starts -3; so three files exist after STOP.
            Assert.Matches(@"recording \S+-2\.mp4", Do("rotate 90"));
            Assert.Matches(@"recording \S+-2\.mp4", Do("rotate 0"));
            Assert.Matches(@"recording \S+-3\.mp4", Do("rotate 270"));
            Do("tap STOP");
            Assert.Equal(3, Directory.GetFiles(Records, "*.mp4").Length);
        }

        [Fact]
        public void GoingToTheBackgroundReturnsToTheMainPage()
        {
            StartWithCameraAndSoundAuto();
            // Sending the app home and reopening it lands on the main page with recording stopped.
            Do("home");
            var screen = Do("open");
            Assert.Contains("[MainPage]", screen);
            Assert.Contains("recording no", screen);
        }

        /// <summary>
        /// Records a real clip of roughly the given length by blocking the test thread between
        /// Start and Stop, so the list can read its duration.
        /// </summary>
        static void Record(string path, int milliseconds)
        {
            var recorder = new MediaRecorder();
            recorder.SetOutputFile(path);
            recorder.Prepare();
            recorder.Start();
            Thread.Sleep(milliseconds);
            recorder.Stop();
        }

        [Fact]
        public void RecordsListNewestFirstWithDurationLeavingOutShortClips()
        {
            LaunchAtMainPage();
            // With no recordings folder, the records button shows this alert, and OK dismisses it.
            Assert.Contains("ALERT \"There are no recordings found. Please start recording first!\": \"You haven't recorded anything!\"", Do("tap records_off"));
            Do("tap OK");

            Directory.CreateDirectory(Records);
            // The 1.1 s clip gets an older creation time so it sorts last, and then come a 10 ms
            // clip, a 3-byte file that is no video, and a 0.3 s clip.
            Record(Path.Combine(Records, "old-1.mp4"), 1100);
            File.SetCreationTime(Path.Combine(Records, "old-1.mp4"), new System.DateTime(2024, 1, 2, 9, 30, 0));
            Record(Path.Combine(Records, "short-1.mp4"), 10);
            File.WriteAllBytes(Path.Combine(Records, "broken-1.mp4"), new byte[] { 1, 2, 3 });
            Record(Path.Combine(Records, "new-1.mp4"), 300);

            // Relaunching lets the main page see that files now exist and show the records_on
            // icon.
            var screen = Phone.Launch();
            Assert.Contains("image records_on.png", screen);
            screen = Do("tap records_on");
            Assert.Contains("[RecordsPage]", screen);
            // Duration lines are picked by their "0:00:" prefix in screen order. Of the four
            // files, three rows get a delete button, and only two of them show a duration, newest
            // first: 0.3 s, then 1.1 s.
            var durations = screen.Split('\n').Where(l => l.Contains("\"0:00:")).Select(l => l.Trim()).ToList();
            Assert.Equal(2, durations.Count);
            Assert.StartsWith("\"0:00:00.3", durations[0]);
            Assert.StartsWith("\"0:00:01.1", durations[1]);
            Assert.Equal(3, screen.Split('\n').Count(l => l.Contains("<delete.png>")));
            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("\"Duration (sec.):\"")));
        }

        [Fact]
        public void DeletingAsksFirstAndDeleteAllRemovesEveryFile()
        {
            Directory.CreateDirectory(Records);
            Record(Path.Combine(Records, "a-1.mp4"), 250);
            Record(Path.Combine(Records, "b-1.mp4"), 250);
            LaunchAtMainPage();
            Do("tap records_on");

            // Deleting asks first; No leaves both files, and Yes removes one row and one file.
            Assert.Contains("ALERT \"Delete Video Record\"", Do("tap delete.png"));
            Do("tap No");
            Assert.Equal(2, Directory.GetFiles(Records).Length);
            Do("tap delete.png");
            Assert.Single(Do("tap Yes").Split('\n'), l => l.Contains("<delete.png>"));
            Assert.Single(Directory.GetFiles(Records));

            // Delete all asks too, and Yes empties the folder and brings back the no-recordings
            // message.
            Assert.Contains("ALERT \"Delete All Records\"", Do("tap Delete all"));
            Assert.Contains("\"There are no recordings found. Please start recording first!\"", Do("tap Yes"));
            Assert.Empty(Directory.GetFiles(Records));
        }

        [Fact]
        public void TappingARecordPlaysItAndBackReturnsToTheRecords()
        {
            Directory.CreateDirectory(Records);
            Record(Path.Combine(Records, "clip-1.mp4"), 250);
            LaunchAtMainPage();
            Do("tap records_on");
            // Tapping a record's Date label opens playback with AspectFit and controls; in
            // landscape the aspect changes to None, and back returns to the list.
            var screen = Do("tap Date");
            Assert.Contains("[PlayVideoPage]", screen);
            Assert.Contains("video playing clip-1.mp4 aspect AspectFit with controls", screen);
            Assert.Contains("aspect None", Do("rotate 90"));
            Assert.Contains("[RecordsPage]", Do("back"));
        }
    }
}
