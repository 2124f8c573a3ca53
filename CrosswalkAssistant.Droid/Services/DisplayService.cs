/*
 * Keeps the window brightness from before the first raise, so repeated raises don't overwrite it
 * with the full level, and restores it once on revert.
 */
using Android.Views;
using CrosswalkAssistant.Services;

namespace CrosswalkAssistant.Droid.Services
{
    /// <summary>
    /// Sets the current activity's window to full brightness and puts back the brightness it had before.
    /// </summary>
    public class DisplayService : IDisplayService
    {
        private float? _previousBrightness;

        public void SetBrightnessToMaxLevel()
        {
            var window = Xamarin.Essentials.Platform.CurrentActivity.Window;
            // A window that never overrode brightness holds -1, no override, so reverting hands
            // brightness back to the system setting.
            _previousBrightness ??= window.Attributes.ScreenBrightness;
            SetBrightness(window, WindowManagerLayoutParams.BrightnessOverrideFull);
        }

        public void RevertBrightnessLevel()
        {
            if (_previousBrightness == null)
                return;
            SetBrightness(Xamarin.Essentials.Platform.CurrentActivity.Window, _previousBrightness.Value);
            _previousBrightness = null;
        }

        private static void SetBrightness(Window window, float brightness)
        {
            var attributes = window.Attributes;
            attributes.ScreenBrightness = brightness;
            // Assigning the attributes back is what applies the change to the window.
            window.Attributes = attributes;
        }
    }
}
