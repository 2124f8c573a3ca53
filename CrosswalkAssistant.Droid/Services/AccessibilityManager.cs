using Android.App;
using Android.Content;
using Android.Views.Accessibility;
using CrosswalkAssistant.Services;

namespace CrosswalkAssistant.Droid.Services
{
    /// <summary>
    /// Has the Android accessibility manager announce a text, when a screen reader is on.
    /// </summary>
    public class AccessibilityManager : IAccessibilityManager
    {
        public void AnnounceAccessibility(string text)
        {
            var manager = (Android.Views.Accessibility.AccessibilityManager)Application.Context.GetSystemService(Context.AccessibilityService);
            if (manager == null || !manager.IsEnabled)
                return;

            var announcement = AccessibilityEvent.Obtain(EventTypes.Announcement);
            announcement.Text.Add(new Java.Lang.String(text));
            manager.SendAccessibilityEvent(announcement);
        }
    }
}
