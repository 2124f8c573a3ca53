/*
 * Points PHONE_HOME at a new folder under the temp path named by a fresh GUID, and clears
 * PHONE_DENIED and PHONE_LOCATION, because environment variables set by an earlier test would
 * otherwise still apply.
 */
using System;
using System.IO;

namespace CrosswalkAssistant.Tests
{
    /// <summary>Gives each test a fresh phone storage folder (Preferences, app files, recordings).</summary>
    public abstract class PhoneHome : IDisposable
    {
        protected PhoneHome()
        {
            Home = Path.Combine(Path.GetTempPath(), "crosswalk-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PHONE_HOME", Home);
            Environment.SetEnvironmentVariable("PHONE_DENIED", null);
            Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
        }

        protected string Home { get; }

        public virtual void Dispose()
        {
            // An IOException while deleting is ignored, so a file still in use does not fail the
            // test.
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
