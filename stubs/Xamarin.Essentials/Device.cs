// Stand-in for the Xamarin.Essentials device APIs the app calls: device info (Android), app folders under
// PHONE_HOME, the torch, the share sheet, the display rotation and the location fix from PHONE_LOCATION.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// The platform is fixed to Android and the version to "13". Xamarin.Essentials reports the
        /// platform and OS version the app actually runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => "13";
    }

    public static class FileSystem
    {
        public static string CacheDirectory => PhoneEnvironment.Folder("cache");
        public static string AppDataDirectory => PhoneEnvironment.Folder("files");
    }

    public static class Flashlight
    {
        /// <summary>
        /// Xamarin.Essentials' Flashlight exposes no on/off state. Neither call here throws, while
        /// the library throws FeatureNotSupportedException on a device without a flash.
        /// </summary>
        public static bool IsOn { get; private set; }

        public static Task TurnOnAsync()
        {
            IsOn = true;
            return Task.CompletedTask;
        }

        public static Task TurnOffAsync()
        {
            IsOn = false;
            return Task.CompletedTask;
        }
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static ShareTextRequest LastRequest { get; private set; }

        public static Task RequestAsync(ShareTextRequest request)
        {
            LastRequest = request;
            return Task.CompletedTask;
        }
    }

    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }

    public enum DisplayRotation
    {
        Unknown = 0,
        Rotation0 = 1,
        Rotation90 = 2,
        Rotation180 = 3,
        Rotation270 = 4
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;

        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// This starts as a fixed 1080 by 2340 portrait screen. Rotate swaps the sides and keeps
        /// density 3, so Rotation90 gives 2340 by 1080, Landscape.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; private set; } =
            new DisplayInfo(1080, 2340, 3, DisplayOrientation.Portrait, DisplayRotation.Rotation0);

        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

        /// <summary>Turns the phone: called by the phone stand-in, as the sensor would.</summary>
        public static void Rotate(DisplayRotation rotation)
        {
            var landscape = rotation == DisplayRotation.Rotation90 || rotation == DisplayRotation.Rotation270;
            var info = MainDisplayInfo;
            MainDisplayInfo = new DisplayInfo(landscape ? 2340 : 1080, landscape ? 1080 : 2340, info.Density,
                landscape ? DisplayOrientation.Landscape : DisplayOrientation.Portrait, rotation);
            MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(MainDisplayInfo));
        }
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
    }

    public static class Geolocation
    {
        static Location Fix()
        {
            // Both location calls read PHONE_LOCATION as "lat,lon" each time; "51.5,-0.12" gives
            // 51.5 and -0.12 with accuracy 5. An unset or malformed value gives null. The
            // requested accuracy is ignored, unlike the library.
            var parts = (Environment.GetEnvironmentVariable("PHONE_LOCATION") ?? string.Empty).Split(',');
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                return null;
            return new Location { Latitude = lat, Longitude = lon, Accuracy = 5 };
        }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Fix());
    }
}
