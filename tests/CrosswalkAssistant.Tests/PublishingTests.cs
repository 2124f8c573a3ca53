using System;
using System.Linq;
using System.Text.RegularExpressions;
using CrosswalkAssistant.Services.Implementations;
using Xamarin.Essentials;
using Xunit;

namespace CrosswalkAssistant.Tests
{
    public class PublishingTests : PhoneSession
    {
        public PublishingTests() => Environment.SetEnvironmentVariable("PHONE_LOCATION", "52.52,13.405");

        /// <summary>
        /// Multiline makes ^ match each line start, so a line such as "POST abc ..." counts once
        /// for POST and is not counted for PUT.
        /// </summary>
        static int Count(string log, string verb) => Regex.Matches(log, $"^{verb} ", RegexOptions.Multiline).Count;

        [Fact]
        public void ActivationPublishesThePointUpdatesItOnEachTickAndDeletesItOnTheTap()
        {
            LaunchAtMainPage();
            Do("tap BtnStop");
            Do("wait 1");
            // The posted coordinates put longitude first, [13.405,52.52], and carry activation 1.
            Assert.Matches("POST \\w+ .*\"coordinates\":\\[13.405,52.52\\].*\"activation\":1", Server);
            Assert.True(Count(Server, "GET") >= 1 && Count(Server, "PUT") >= 1);
            Do("tap STOP");
            // The delete can reach the server after the tap returns, so Eventually polls for up to
            // 50 × 100 ms (5 s) before the count is checked.
            Eventually(() => Count(Server, "DELETE") == 1);
            Assert.Equal(1, Count(Server, "DELETE"));
        }

        [Fact]
        public void GoingToTheBackgroundRemovesThePoint()
        {
            LaunchAtMainPage();
            Do("tap BtnStop");
            Do("home");
            Eventually(() => Count(Server, "DELETE") == 1);
            Assert.Equal(1, Count(Server, "POST"));
            Assert.Equal(1, Count(Server, "DELETE"));
        }

        [Fact]
        public void CrossRoadActionPublishesAndATapDeletesThePoint()
        {
            LaunchAtMainPage(Droid.CustomActions.CrossRoad);
            Eventually(() => Count(Server, "POST") == 1);
            Do("tap STOP");
            Eventually(() => Count(Server, "DELETE") == 1);
            Assert.Equal(1, Count(Server, "DELETE"));
        }

        [Fact]
        public void NothingIsPublishedWhenUncheckedOrWithoutLocationPermission()
        {
            // Unchecking "Safer crosswalks" turns publishing off for the first activation; the
            // second run sets publishing back to Auto but denies location, and neither run may
            // post.
            LaunchAtMainPage();
            Do("tap settings");
            Do("tap Safer crosswalks");
            Do("back");
            Do("tap BtnStop");
            Do("wait 1");
            Do("tap STOP");

            Environment.SetEnvironmentVariable("PHONE_DENIED", "LocationWhenInUse");
            Preferences.Set("LocationPublish", "Auto");
            Phone.Launch();
            Do("tap BtnStop");
            Do("wait 1");
            Assert.Equal(0, Count(Server, "POST"));
        }

        [Fact]
        public void BackOnTheMainPageRemovesThePointBeforeQuitting()
        {
            LaunchAtMainPage(Droid.CustomActions.CrossRoad);
            Eventually(() => Count(Server, "POST") == 1);
            Do("back");
            // This check does not wait, so the DELETE must have been logged by the time back
            // returns.
            Assert.Equal(1, Count(Server, "DELETE"));
            Assert.True(Phone.IsClosed);
        }

        [Fact]
        public void FailedPostIsTriedAgainAndIdIsKeptUntilDeleteAnswers204()
        {
            // Starting and then stopping a server yields a port with nothing listening. The
            // service is created while the variable names that port, and the variable is reset
            // afterwards for the other tests.
            var server = Geohosting.Program.Start("http://127.0.0.1:0");
            var url = server.Urls.Single();
            server.StopAsync().Wait();
            Environment.SetEnvironmentVariable("GEOHOSTING_API_URL", url + "/api/v1");
            var service = new LocationService();
            Environment.SetEnvironmentVariable("GEOHOSTING_API_URL", GeohostingUrl);

            // The first send fails because nothing listens; after the restart, the retry gives
            // exactly one POST.
            service.SendRoadCrossingCoordinates(1).Wait();
            server = Geohosting.Program.Start(url);
            service.SendRoadCrossingCoordinates(1).Wait();
            Assert.Equal(1, Count(Server, "POST"));

            // Removing while the server is down does not get a 204, so the id is kept;
            // ResumeService lets sends through again, and the next send first asks for the kept id
            // with one GET.
            server.StopAsync().Wait();
            service.RemoveRoadCrossingCoordinates().Wait();
            server = Geohosting.Program.Start(url);
            service.ResumeService();
            service.SendRoadCrossingCoordinates(1).Wait();
            Assert.Equal(1, Count(Server, "GET"));
            // The restarted server lost the point that the kept id names, so it is created anew.
            Assert.Equal(2, Count(Server, "POST"));
            server.StopAsync().Wait();
        }

        [Fact]
        public void SendsAfterARemovalAreDroppedUntilTheServiceIsResumed()
        {
            var service = new LocationService();
            // A send after a removal is dropped; its possible AggregateException is swallowed, and
            // no POST may appear until ResumeService.
            service.RemoveRoadCrossingCoordinates().Wait();
            try { service.SendRoadCrossingCoordinates(1).Wait(); } catch (AggregateException) { }
            Assert.Equal(0, Count(Server, "POST"));

            service.ResumeService();
            service.SendRoadCrossingCoordinates(1).Wait();
            Assert.Equal(1, Count(Server, "POST"));
        }
    }
}
