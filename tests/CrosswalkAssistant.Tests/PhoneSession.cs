using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;

namespace CrosswalkAssistant.Tests
{
    /// <summary>
    /// Runs the app on the phone stand-in, as run.sh does, with the geohosting stand-in on a loopback port. The
    /// app builds its container once per process, so the server and its URL are set before the first launch.
    /// </summary>
    public abstract class PhoneSession : PhoneHome
    {
        protected static readonly string GeohostingUrl;
        static readonly StringWriter ServerLog = new StringWriter();

        static PhoneSession()
        {
            Console.SetOut(TextWriter.Synchronized(ServerLog));
            var server = Geohosting.Program.Start("http://127.0.0.1:0");
            GeohostingUrl = server.Urls.First() + "/api/v1";
            Environment.SetEnvironmentVariable("GEOHOSTING_API_URL", GeohostingUrl);
        }

        protected readonly global::Phone.Phone Phone = new global::Phone.Phone();
        readonly int _logStart;

        protected PhoneSession()
        {
            _logStart = ServerLog.ToString().Length;
            DeviceDisplay.Rotate(DisplayRotation.Rotation0);
        }

        /// <summary>What the geohosting stand-in printed during this test.</summary>
        protected string Server => ServerLog.ToString().Substring(_logStart);

        protected string Do(string touch) => Phone.Do(touch);

        /// <summary>A start after the first one: the location explanation was confirmed.</summary>
        protected string LaunchAtMainPage(string action = null)
        {
            Phone.Launch();
            Phone.Do("tap OK");
            return Phone.Launch(action);
        }

        protected string Records => Path.Combine(Home, "external", "DCIM", "CrosswalkAssistant");

        protected static void Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
        }

        public override void Dispose()
        {
            Phone.Quit();
            base.Dispose();
        }
    }
}
