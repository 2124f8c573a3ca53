using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;

namespace CrosswalkAssistant.Tests
{
    public class StartTests : PhoneSession
    {
        [Fact]
        public void FirstStartExplainsLocationThenLaterStartsOpenTheMainPage()
        {
            Assert.Contains("[LocationDataExplain]", Phone.Launch());
            Assert.Contains("[MainPage]", Do("tap OK"));
            Assert.Contains("[MainPage]", Phone.Launch());
        }

        [Fact]
        public void SwitchesTurnCaptureAndWhistleAndAreReadBackAtTheNextStart()
        {
            LaunchAtMainPage();
            // One tap each moves video capture and sound to their auto state, stored as "Auto".
            Assert.Contains("image camera_on_auto.png", Do("tap phone"));
            Assert.Contains("image sound_on_auto.png", Do("tap sound_off"));
            Assert.Equal("Auto", Preferences.Get("VideoCapture", ""));
            Assert.Equal("Auto", Preferences.Get("Sound", ""));

            // After a relaunch the stored states show again; further taps move sound to plain on
            // and video capture back to off.
            var screen = Phone.Launch();
            Assert.Contains("switch \"Video Capture (4)\" on", screen);
            Assert.Contains("image sound_on_auto.png", screen);
            Assert.Contains("image sound_on.png", Do("tap Sound Capture (3)"));
            Assert.Contains("image phone.png", Do("tap Video Capture (4)"));
        }

        [Fact]
        public void DeniedCameraLeavesCaptureOff()
        {
            System.Environment.SetEnvironmentVariable("PHONE_DENIED", "Camera");
            LaunchAtMainPage();
            Assert.Contains("image phone.png", Do("tap phone"));
            Assert.Equal("Off", Preferences.Get("VideoCapture", ""));
        }

        /// <summary>
        /// Its check reports denied, but a request grants, so the helper must ask rather than stop
        /// at the check.
        /// </summary>
        class GrantedWhenAsked : Permissions.BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Denied);

            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        [Fact]
        public void APermissionGrantedWhenAskedCountsAsGranted()
        {
            Phone.Launch();
            Assert.True(Utils.Utils.CheckAndRequestAllPermissionsGranted(new Permissions.BasePermission[] { new GrantedWhenAsked() }).Result);
        }

        [Fact]
        public void HoldingTheSoundIconWhistlesUntilReleasedButNotWhileSoundIsOff()
        {
            LaunchAtMainPage();
            // While sound is off, holding the icon does not whistle; after one tap to auto,
            // holding whistles until released.
            Assert.Contains("sound off", Do("hold sound_off"));
            Do("release sound_off");
            Do("tap sound_off");
            Assert.Contains("sound whistle looping", Do("hold sound_on_auto"));
            Assert.Contains("sound off", Do("release sound_on_auto"));
        }

        [Fact]
        public void CrossRoadActionOpensTheStopPage()
        {
            // The cross-road launch action opens the stop page directly.
            Assert.Contains("[StopPage]", LaunchAtMainPage(Droid.CustomActions.CrossRoad));
        }

        [Fact]
        public void ShareSendsTheAppsUrlNameAndMessage()
        {
            LaunchAtMainPage();
            Assert.Contains("shared \"Crosswalk Assistant\" https://crosswalkassistant.evvotro.com/ \"Hi! I am using", Do("tap share"));
        }

        [Fact]
        public void LikeOpensTheStoreReviewPage()
        {
            LaunchAtMainPage();
            Assert.Contains("review page com.evvotro.crosswalkassistant", Do("tap like"));
        }

        [Fact]
        public void BackOnTheMainPageStoresTheSettingsAndQuits()
        {
            LaunchAtMainPage();
            // Back writes the page's current state, so the "Off" stored behind its back is
            // replaced by "Auto", and the app closes.
            Do("tap sound_off");
            Preferences.Set("Sound", "Off");
            Assert.Contains("the app is closed", Do("back"));
            Assert.Equal("Auto", Preferences.Get("Sound", ""));
        }

        [Fact]
        public void PagesWithAnAccessibleNameAnnounceItAndTheMainPageStaysSilent()
        {
            Phone.Launch();
            // Dismissing the location explanation to reach the main page is not announced; opening
            // settings says "Preferences".
            Assert.DoesNotContain("said \"Main Screen\"", Do("tap OK"));
            Assert.Contains("said \"Preferences\"", Do("tap settings"));
        }
    }
}
