// Stand-in for Android's part on a phone: it launches the head's main activity (or the one whose intent filter
// has the action), runs the main looper, prints the screen and takes typed touches, one a line:
// show, tap T, hold T, release T, type T VALUE, link URL, rotate 0|90|180|270, back, home, open, wait SECONDS,
// quit. T is an x:Name, an automation name, a text or title, or an image file name; T#2 is the second match.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Plugin.SimpleAudioPlayer;
using Plugin.StoreReview;
using Xamarin.Essentials;
using Xamarin.Forms;
using AndroidPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace Phone
{
    public class Phone
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Main(string[] args)
        {
            var actionIndex = Array.IndexOf(args, "--action");
            var phone = new Phone();
            Console.WriteLine(phone.Launch(actionIndex >= 0 && actionIndex + 1 < args.Length ? args[actionIndex + 1] : null));
            string line;
            while (!phone.IsClosed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    Console.WriteLine($"> {line.Trim()}\n{phone.Do(line)}");
            }
            phone.Quit();
        }

        public bool IsClosed => ActivityThread.Current == null;

        public string Launch(string action = null)
        {
            var head = Assembly.Load("CrosswalkAssistant.Droid");
            // The head is loaded by assembly name, and the first type marked MainLauncher, or with
            // an intent filter naming the action, is started directly. Android would resolve the
            // intent through the package manager and the manifest.
            var activity = head.GetTypes().First(t => action == null
                ? t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true
                : t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            ActivityThread.Launch(activity, action);
            return Settle();
        }

        public void Quit()
        {
            Looper.MainLooper.Run(() => ActivityThread.Current?.Finish());
            ActivityThread.EndIfFinished();
        }

        public string Show() => Looper.MainLooper.Run(Render);

        /// <summary>Carries out one typed touch and returns the screen after it.</summary>
        public string Do(string line)
        {
            var command = line.Trim().Split(' ', 2);
            var argument = command.Length > 1 ? command[1].Trim() : string.Empty;
            string note = null;
            switch (command[0])
            {
                case "show": break;
                case "tap": note = OnTarget(argument, Tap); break;
                case "hold": note = OnTarget(argument, e => Touch(e, MotionEventActions.Down)); break;
                case "release": note = OnTarget(argument, e => Touch(e, MotionEventActions.Up)); break;
                case "type": note = TypeInto(argument); break;
                case "link": note = Looper.MainLooper.Run(() => Link(argument)); break;
                case "rotate": note = Rotate(argument); break;
                case "back": ActivityThread.Back(); break;
                case "home": ActivityThread.Home(); break;
                case "open": ActivityThread.Open(); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture))); break;
                case "quit": Quit(); break;
                default: note = $"unknown touch: {command[0]}"; break;
            }
            var screen = Settle();
            return note == null ? screen : $"({note})\n{screen}";
        }

        string Settle()
        {
            for (var i = 0; i < 3 || (AndroidPlatform.IsAnimating && i < 30); i++)
            {
                Looper.MainLooper.WaitIdle();
                Thread.Sleep(100);
            }
            Looper.MainLooper.Run(() =>
            {
                var orientation = ActivityThread.Current?.RequestedOrientation;
                if (orientation == ScreenOrientation.Portrait && IsLandscape(DeviceDisplay.MainDisplayInfo.Rotation))
                    DeviceDisplay.Rotate(DisplayRotation.Rotation0);
            });
            Looper.MainLooper.WaitIdle();
            ActivityThread.EndIfFinished();
            return Show();
        }

        static bool IsLandscape(DisplayRotation rotation) => rotation == DisplayRotation.Rotation90 || rotation == DisplayRotation.Rotation270;

        // ---- the screen ----

        string Render()
        {
            if (IsClosed)
                return "(the app is closed)";
            var screen = new StringBuilder();
            if (AndroidPlatform.CurrentPage != null)
                Walk(AndroidPlatform.CurrentPage, 0, screen);
            var alert = AndroidPlatform.PendingAlert;
            if (alert != null)
                screen.AppendLine($"ALERT \"{alert.Title}\": \"{alert.Message}\" [{alert.Accept}] [{alert.Cancel}]".Replace(" []", ""));
            screen.AppendLine(Status());
            return screen.ToString().TrimEnd();
        }

        static string Status()
        {
            var activity = ActivityThread.Current;
            var audio = (Android.Media.AudioManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AudioService);
            var announcer = (Android.Views.Accessibility.AccessibilityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AccessibilityService);
            var player = CrossSimpleAudioPlayer.Current;
            var brightness = activity.Window.Attributes.ScreenBrightness;
            var share = Share.LastRequest;
            var parts = new List<string>
            {
                "torch " + (Flashlight.IsOn ? "on" : "off"),
                $"volume {audio.GetStreamVolume(Android.Media.Stream.Music)}/{audio.GetStreamMaxVolume(Android.Media.Stream.Music)}",
                "brightness " + (brightness < 0 ? "auto" : $"{brightness * 100:0}%"),
                "sound " + (player.IsPlaying ? (player.Loop ? "whistle looping" : "whistle") : "off"),
                "recording " + (Android.Media.MediaRecorder.Recording == null ? "no" : Path.GetFileName(Android.Media.MediaRecorder.Recording)),
                $"orientation {activity.RequestedOrientation} {DeviceDisplay.MainDisplayInfo.Rotation}",
                activity.IsFinishing ? "finishing" : ActivityThread.IsInForeground ? "foreground" : "background"
            };
            if (announcer.LastAnnouncement != null)
                parts.Add($"said \"{announcer.LastAnnouncement}\"");
            if (share != null)
                parts.Add($"shared \"{share.Title}\" {share.Uri} \"{share.Text}\"");
            if (((PhoneStoreReview)CrossStoreReview.Current).LastOpenedAppId is string appId)
                parts.Add($"review page {appId}");
            return "STATUS " + string.Join(" | ", parts);
        }

        static void Walk(Element element, int depth, StringBuilder screen)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var line = Describe(element);
            if (line != null)
                screen.Append(' ', depth * 2).AppendLine(line);
            foreach (var child in AndroidPlatform.Children(element))
                Walk(child, line == null ? depth : depth + 1, screen);
        }

        static string Describe(Element element)
        {
            string line = element switch
            {
                NavigationPage _ => null,
                Page page => $"[{page.GetType().Name}] {AutomationProperties.GetName(page)}".TrimEnd(),
                Label label => $"\"{label.Text}\"",
                Button button => $"<{button.Text}>",
                ImageButton imageButton => $"<{FileOf(imageButton.Source)}>",
                Image image => $"image {FileOf(image.Source)}",
                Switch toggle => $"switch \"{AutomationProperties.GetName(toggle)}\" {(toggle.IsToggled ? "on" : "off")}",
                Slider slider => $"slider {slider.StyleId} {slider.Value.ToString("0.00", CultureInfo.InvariantCulture)}",
                ActivityIndicator indicator => indicator.IsRunning ? "(loading...)" : null,
                WebView web => $"web {AndroidPlatform.LoadedUrl(web) ?? "(loading)"}",
                Cell cell => DescribeCell(cell),
                _ => null
            };
            if (line == null && element.GetType().Name == "VideoView")
                line = DescribeVideo();
            if (line == null && element.GetType().Name == "ColorWheel" && Property(element, "SelectedColor") is Color wheel)
                line = $"colour wheel {Hex(wheel)}";
            if (line == null && element is Layout layout && layout.BackgroundColor != Color.Default)
                line = $"background {Hex(layout.BackgroundColor)}";
            if (line == null)
                return null;
            if (element is VisualElement visual && visual.Opacity == 0)
                line += " (transparent)";
            if (element is VisualElement { IsEnabled: false } || element is Cell { IsEnabled: false })
                line += " (disabled)";
            return line;
        }

        static string DescribeCell(Cell cell)
        {
            var line = $"{{{Property(cell, "Title")}}}";
            foreach (var name in new[] { "ValueText", "Number", "HintText" })
                if (Property(cell, name) is object value)
                    line += $" {value}";
            if (Property(cell, "Checked") is bool isChecked)
                line += isChecked ? " [x]" : " [ ]";
            if (Property(cell, "HintTextColor") is Color color && color != Color.Default)
                line += $" {Hex(color)}";
            return line;
        }

        static string DescribeVideo()
        {
            var player = (MediaManager.PhoneMediaManager)MediaManager.CrossMediaManager.Current;
            return player.Playing == null
                ? "video (nothing)"
                : $"video playing {player.Playing.Name} aspect {player.VideoAspect}{(player.ShowPlaybackControls ? " with controls" : "")}";
        }

        static object Property(object target, string name) => target.GetType().GetProperty(name)?.GetValue(target);

        static string FileOf(ImageSource source) => (source as FileImageSource)?.File;

        static string Hex(Color color) => $"#{(int)(color.R * 255):X2}{(int)(color.G * 255):X2}{(int)(color.B * 255):X2}";

        // ---- the touches ----

        string OnTarget(string target, Func<Element, string> touch) => Looper.MainLooper.Run(() =>
        {
            var alert = AndroidPlatform.PendingAlert;
            if (alert != null)
            {
                if (target != alert.Accept && target != alert.Cancel)
                    return "an alert waits for an answer";
                AndroidPlatform.PendingAlert = null;
                alert.SetResult(target == alert.Accept);
                return null;
            }
            var element = Find(target);
            return element == null ? $"nothing called {target} on screen" : touch(element);
        });

        Element Find(string target)
        {
            var index = 1;
            var hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out var n))
            {
                index = n;
                target = target.Substring(0, hash);
            }
            var all = OnScreen().ToList();
            bool Named(Element e) =>
                e.StyleId == target || AutomationProperties.GetName(e) == target
                || (Property(e, "Text") ?? Property(e, "Title")) as string == target
                || (Property(e, "Source") is FileImageSource file && (file.File == target || Path.GetFileNameWithoutExtension(file.File) == target));
            return all.Where(Named).Skip(index - 1).FirstOrDefault()
                   ?? (index == 1 ? all.OfType<Page>().Select(p => p.FindByName<Element>(target)).FirstOrDefault(e => e != null) : null);
        }

        /// <summary>The visible elements of the page shown, in screen order.</summary>
        static IEnumerable<Element> OnScreen()
        {
            IEnumerable<Element> Visible(Element e) => e is VisualElement { IsVisible: false }
                ? Enumerable.Empty<Element>()
                : AndroidPlatform.Children(e).SelectMany(Visible).Prepend(e);
            return AndroidPlatform.CurrentPage == null ? Enumerable.Empty<Element>() : Visible(AndroidPlatform.CurrentPage);
        }

        static IEnumerable<Element> SelfAndAncestors(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                yield return e;
        }

        static string Touch(Element element, MotionEventActions action)
        {
            // The event goes only to the nearest element, itself or an ancestor, whose native
            // container has a Touch handler, and no further. Android passes it down the whole view
            // hierarchy from the window.
            var container = SelfAndAncestors(element).Select(AndroidPlatform.GetContainer).FirstOrDefault(c => c != null && c.HasTouchListener);
            if (container == null)
                return "nothing listens to touches there";
            container.DispatchTouchEvent(new MotionEvent(action));
            return null;
        }

        static string Tap(Element element)
        {
            if (SelfAndAncestors(element).Any(e => e is VisualElement { IsEnabled: false } || e is Cell { IsEnabled: false }))
                return "disabled";
            Touch(element, MotionEventActions.Down);
            Touch(element, MotionEventActions.Up);
            // After the raw touches, the click, toggle or tap is raised directly on the nearest
            // ancestor that takes one, rather than arising from the touch as on Android. So a
            // button gets both its touch events and a Clicked.
            foreach (var target in SelfAndAncestors(element))
            {
                switch (target)
                {
                    case IButtonController button:
                        button.SendClicked();
                        return null;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return null;
                    case Cell cell:
                        typeof(Cell).GetMethod("OnTapped", Any).Invoke(cell, null);
                        return null;
                    case Xamarin.Forms.View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            typeof(TapGestureRecognizer).GetMethod("SendTapped", Any).Invoke(recognizer, new object[] { view });
                        return null;
                }
            }
            return "nothing happens";
        }

        string TypeInto(string argument)
        {
            string target, value;
            if (argument.StartsWith("\""))
            {
                var end = argument.IndexOf('"', 1);
                target = argument.Substring(1, end - 1);
                value = argument.Substring(end + 1).Trim();
            }
            else
            {
                var parts = argument.Split(' ', 2);
                target = parts[0];
                value = parts.Length > 1 ? parts[1] : string.Empty;
            }
            return OnTarget(target, element =>
            {
                var property = new[] { "Text", "ValueText", "Number", "Value", "SelectedColor" }
                    .Select(name => element.GetType().GetProperty(name)).FirstOrDefault(p => p != null && p.CanWrite);
                if (property == null)
                    return "nothing to type into";
                // The whole value lands in one property set, with none of the keyboard or
                // per-character edits of real typing on Android, so a change handler sees a single
                // change.
                property.SetValue(element, property.PropertyType == typeof(Color)
                    ? new ColorTypeConverter().ConvertFromInvariantString(value)
                    : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                return null;
            });
        }

        static string Link(string url)
        {
            var web = OnScreen().OfType<WebView>().FirstOrDefault();
            if (web == null)
                return "no web view on screen";
            return AndroidPlatform.Navigate(web, url) ? null : $"blocked {url}";
        }

        static string Rotate(string degrees)
        {
            var rotation = degrees switch
            {
                "90" => DisplayRotation.Rotation90,
                "180" => DisplayRotation.Rotation180,
                "270" => DisplayRotation.Rotation270,
                _ => DisplayRotation.Rotation0
            };
            return Looper.MainLooper.Run(() =>
            {
                var requested = ActivityThread.Current?.RequestedOrientation;
                if (IsLandscape(rotation) && (requested == ScreenOrientation.Portrait || requested == ScreenOrientation.SensorPortrait))
                    return "the app keeps portrait";
                DeviceDisplay.Rotate(rotation);
                return null;
            });
        }
    }
}
