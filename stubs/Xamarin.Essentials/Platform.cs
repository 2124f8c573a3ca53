// Stand-in for Xamarin.Essentials.Platform on Android: Init keeps the activity that the app runs in.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => CurrentActivity = activity;
    }
}
