// Stand-in for Android.Views, Android.Widget and Android.Views.Accessibility: views with touch events, the
// window's brightness, the surface, and the accessibility manager that takes announcements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) => Action = action;

        public MotionEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public bool LongClickable { get; set; }

        public event EventHandler<TouchEventArgs> Touch;

        public bool HasTouchListener => Touch != null;

        public bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(e);
            Touch?.Invoke(this, args);
            return args.Handled;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e) => Event = e;

            public MotionEvent Event { get; }
            public bool Handled { get; set; } = true;
        }
    }

    public class ViewGroup : View
    {
    }

    public class Surface : Java.Lang.Object
    {
        public Surface(Android.Graphics.SurfaceTexture texture)
        {
        }
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public const float BrightnessOverrideNone = -1f;
        public const float BrightnessOverrideFull = 1f;

        public float ScreenBrightness { get; set; } = BrightnessOverrideNone;
    }

    public class Window : Java.Lang.Object
    {
        WindowManagerLayoutParams _attributes = new WindowManagerLayoutParams();

        public WindowManagerLayoutParams Attributes
        {
            // Returns a fresh copy that holds only the brightness, not the window's own parameters
            // as Android does, so edits take effect only when assigned back.
            get => new WindowManagerLayoutParams { ScreenBrightness = _attributes.ScreenBrightness };
            set => _attributes = value;
        }
    }
}

namespace Android.Views.Accessibility
{
    public enum EventTypes
    {
        Announcement = 0x4000
    }

    public class AccessibilityEvent : Java.Lang.Object
    {
        public EventTypes EventType { get; set; }
        public IList<Java.Lang.ICharSequence> Text { get; } = new List<Java.Lang.ICharSequence>();

        public static AccessibilityEvent Obtain(EventTypes eventType) => new AccessibilityEvent { EventType = eventType };
    }

    public class AccessibilityManager : Java.Lang.Object
    {
        /// <summary>
        /// Always true here, whatever is switched on. SendAccessibilityEvent keeps only the text of
        /// announcements and drops every other event type.
        /// </summary>
        public bool IsEnabled => true;

        /// <summary>What the screen reader last said.</summary>
        public string LastAnnouncement { get; private set; }

        public void SendAccessibilityEvent(AccessibilityEvent e)
        {
            if (e.EventType == EventTypes.Announcement)
                LastAnnouncement = string.Join(" ", e.Text.Select(t => t.ToString()));
        }
    }
}

namespace Android.Widget
{
    public class FrameLayout : Android.Views.ViewGroup
    {
    }
}

namespace Android.Graphics
{
    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }
}

namespace Android.Runtime
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string message)
        {
            Console.Error.WriteLine($"E/{tag}: {message}");
            // Returns 0, where Android's Log returns the number of bytes written.
            return 0;
        }
    }

    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
