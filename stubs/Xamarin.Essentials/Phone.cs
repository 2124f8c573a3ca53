// Stand-in for the phone's storage and settings that Xamarin.Essentials reads on a device:
// PHONE_HOME (folder, default .phone), PHONE_DENIED (denied permissions), PHONE_LOCATION ("lat,lon").
using System;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    static class PhoneEnvironment
    {
        public static string Home
        {
            get
            {
                var home = Path.GetFullPath(Environment.GetEnvironmentVariable("PHONE_HOME") ?? ".phone");
                Directory.CreateDirectory(home);
                return home;
            }
        }

        public static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Home, name)).FullName;

        public static bool IsDenied(string permission) =>
            (Environment.GetEnvironmentVariable("PHONE_DENIED") ?? string.Empty)
            .Split(',').Any(p => p.Trim().Equals(permission, StringComparison.OrdinalIgnoreCase));
    }
}
