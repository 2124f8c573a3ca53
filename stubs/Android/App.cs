// Stand-in for Android.App and Android.Content: the application context and its system services, the activity
// and its lifecycle, intents, and the activity attributes. ActivityThread drives the lifecycle, as Android does.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string CameraService = "camera";
        public const string AudioService = "audio";
        public const string AccessibilityService = "accessibility";

        static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>
        {
            { CameraService, new Android.Hardware.Camera2.CameraManager() },
            { AudioService, new Android.Media.AudioManager() },
            { AccessibilityService, new Android.Views.Accessibility.AccessibilityManager() }
        };

        /// <summary>
        /// Only the camera, audio and accessibility names are known here, and any other name gives
        /// null, while Android serves many more services; each name gives one shared instance for
        /// every context.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => Services.TryGetValue(name, out var service) ? service : null;

        /// <summary>The app's folder on external storage: PHONE_HOME/external/TYPE.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            // The folder lies under the PHONE_HOME environment variable, or .phone in the working
            // directory, instead of the app's folder on the device's external storage.
            var home = System.Environment.GetEnvironmentVariable("PHONE_HOME") ?? ".phone";
            return new Java.IO.File(Directory.CreateDirectory(Path.Combine(home, "external", type ?? string.Empty)).FullName);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent(string action) => Action = action;

        public string Action { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        FullSensor = 10
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        UiMode = 0x200,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        public Android.Content.Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        /// <summary>
        /// Setting this only stores the value in this stub; on Android it also turns the screen to
        /// the requested orientation.
        /// </summary>
        public ScreenOrientation RequestedOrientation { get; set; }
        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Always posts the action to the main looper, even when called on the main thread, where
        /// Android runs it at once.
        /// </summary>
        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action);

        /// <summary>
        /// Only marks the activity; it is paused, stopped and destroyed when
        /// ActivityThread.EndIfFinished runs, while Android goes through those steps by itself
        /// after finish.
        /// </summary>
        public void Finish() => IsFinishing = true;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed() => Finish();

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    /// <summary>Runs an activity's lifecycle on the main looper, as Android's activity thread does.</summary>
    public static class ActivityThread
    {
        public static Activity Current { get; private set; }
        public static bool IsInForeground { get; private set; }

        public static Activity Launch(Type activityType, string action)
        {
            return Looper.MainLooper.Run(() =>
            {
                // Only one activity is kept: launching destroys the current one, unlike Android,
                // which keeps earlier activities on its back stack.
                if (Current != null)
                    Destroy();
                var activity = (Activity)Activator.CreateInstance(activityType);
                activity.RequestedOrientation = ((ActivityAttribute)Attribute.GetCustomAttribute(activityType, typeof(ActivityAttribute)))?.ScreenOrientation ?? ScreenOrientation.Unspecified;
                activity.Intent = new Android.Content.Intent(action ?? Android.Content.Intent.ActionMain);
                Current = activity;
                activity.PerformCreate(new Bundle());
                activity.PerformStart();
                activity.PerformResume();
                IsInForeground = true;
                return activity;
            });
        }

        public static void Home() => Looper.MainLooper.Run(() =>
        {
            if (Current == null || !IsInForeground) return;
            Current.PerformPause();
            Current.PerformStop();
            IsInForeground = false;
        });

        public static void Open() => Looper.MainLooper.Run(() =>
        {
            if (Current == null || IsInForeground) return;
            Current.PerformStart();
            Current.PerformResume();
            IsInForeground = true;
        });

        public static void Back() => Looper.MainLooper.Run(() => Current?.OnBackPressed());

        /// <summary>Destroys the current activity once it has finished.</summary>
        public static bool EndIfFinished() => Looper.MainLooper.Run(() =>
        {
            if (Current == null || !Current.IsFinishing) return false;
            Destroy();
            return true;
        });

        static void Destroy()
        {
            if (IsInForeground)
            {
                Current.PerformPause();
                Current.PerformStop();
            }
            Current.PerformDestroy();
            Current = null;
            IsInForeground = false;
        }
    }
}
