// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init with the platform
// services on the main looper, the activity that loads the application, platform effects, and the renderer's
// duties on each page shown: platform enabled, disappearing and appearing, effects attached to a native
// container, collection view item templates realised and kept in step, web views navigated, alerts held until
// the phone answers them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new Type[0]);
            // Alerts are stored in Platform.PendingAlert and no dialog is shown, unlike
            // Xamarin.Forms on Android, which displays an alert dialog.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName,
                (page, alert) => Platform.Android.Platform.PendingAlert = alert);
            IsInitialized = true;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HashSet<Timer> Timers = new HashSet<Timer>();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            /// <summary>
            /// Always Light in this stub; Xamarin.Forms on Android reports Dark when the device is
            /// in night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);
            public Ticker CreateTicker() => new LooperTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Throws here, while Xamarin.Forms gives the application's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Only writes the address to the console; Xamarin.Forms starts an Android activity to
            /// open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine($"open {uri}");
            public void QuitApplication() => ActivityThread.Current?.Finish();
            /// <summary>
            /// Every view measures 100 by 40 whatever the constraints, whereas Xamarin.Forms
            /// measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Title => 24,
                NamedSize.Caption => 12,
                _ => 14
            };

            /// <summary>Runs the callback on the main looper after each interval until it returns false.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        lock (Timers) { Timers.Remove(timer); timer.Dispose(); }
                }));
                lock (Timers) Timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        class LooperTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer()
            {
                _timer?.Dispose();
                _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(-1)), null, 0, 16);
                Platform.Android.Platform.IsAnimating = true;
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
                Platform.Android.Platform.IsAnimating = false;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public abstract class PlatformEffect : PlatformEffect<ViewGroup, global::Android.Views.View>
    {
    }

    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started;

        protected void LoadApplication(Application application)
        {
            _application = application;
            application.PropertyChanged += OnApplicationPropertyChanged;
            Platform.SetPage(application.MainPage);
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                Platform.SetPage(_application.MainPage);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Send(_started ? "SendResume" : "SendStart");
            _started = true;
        }

        protected override void OnStop()
        {
            Send("SendSleep");
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            if (_application != null)
                _application.PropertyChanged -= OnApplicationPropertyChanged;
            Platform.SetPage(null);
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }

        void Send(string lifecycleMethod) =>
            typeof(Application).GetMethod(lifecycleMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(_application, null);
    }

    /// <summary>The renderer's part: the page shown and what each of its elements needs from the platform.</summary>
    public static class Platform
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly ConditionalWeakTable<Element, ViewGroup> Containers = new ConditionalWeakTable<Element, ViewGroup>();
        static readonly ConditionalWeakTable<ItemsView, List<Element>> Realised = new ConditionalWeakTable<ItemsView, List<Element>>();
        static readonly ConditionalWeakTable<WebView, string> Loaded = new ConditionalWeakTable<WebView, string>();

        public static Page CurrentPage { get; private set; }

        /// <summary>True while an animation runs on the ticker.</summary>
        public static bool IsAnimating { get; internal set; }

        /// <summary>The alert on screen, until the phone answers it.</summary>
        public static AlertArguments PendingAlert { get; set; }

        public static string LoadedUrl(WebView webView) => Loaded.TryGetValue(webView, out var url) ? url : null;

        public static ViewGroup GetContainer(Element element) => Containers.TryGetValue(element, out var container) ? container : null;

        /// <summary>The element's children as the renderers see them, cells and realised items included.</summary>
        public static IEnumerable<Element> Children(Element element)
        {
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is ViewCell viewCell && viewCell.View != null)
                children = children.Append(viewCell.View);
            if (element.GetType().GetProperty("Sections")?.GetValue(element) is IEnumerable sections)
                children = children.Concat(sections.OfType<IEnumerable<Cell>>().SelectMany(cells => cells));
            return children.Distinct().ToList();
        }

        internal static void SetPage(Page page)
        {
            if (CurrentPage == page)
                return;
            if (CurrentPage != null)
            {
                CurrentPage.DescendantAdded -= OnDescendantAdded;
                ((IPageController)CurrentPage).SendDisappearing();
            }
            CurrentPage = page;
            PendingAlert = null;
            if (page == null)
                return;
            page.DescendantAdded += OnDescendantAdded;
            Prepare(page);
            ((IPageController)page).SendAppearing();
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e) => Prepare(e.Element);

        static void Prepare(Element element)
        {
            if (element is VisualElement visual)
                typeof(VisualElement).GetProperty("IsPlatformEnabled", Any)?.SetValue(visual, true);
            var controller = (IElementController)element;
            if (element.Effects.Count > 0 && controller.EffectControlProvider == null)
            {
                // Each element with effects gets an empty FrameLayout as its container, not the
                // native view its renderer would make in Xamarin.Forms.
                var container = new FrameLayout();
                Containers.AddOrUpdate(element, container);
                controller.EffectControlProvider = new EffectControlProvider(container);
            }
            if (element is ItemsView itemsView && !Realised.TryGetValue(itemsView, out _))
                WatchItems(itemsView);
            if (element is WebView webView && webView.Source is UrlWebViewSource source)
                Looper.MainLooper.Post(() => Navigate(webView, source.Url));
            foreach (var child in Children(element))
                Prepare(child);
        }

        static void WatchItems(ItemsView view)
        {
            Realised.Add(view, new List<Element>());
            INotifyCollectionChanged watched = null;
            void Watch()
            {
                if (watched != null)
                    watched.CollectionChanged -= OnChanged;
                watched = view.ItemsSource as INotifyCollectionChanged;
                if (watched != null)
                    watched.CollectionChanged += OnChanged;
                Realise(view);
            }
            void OnChanged(object s, NotifyCollectionChangedEventArgs e) => Realise(view);
            view.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ItemsView.ItemsSource))
                    Watch();
            };
            Watch();
        }

        /// <summary>Makes one view from the item template for each item, or the empty view when there are none.</summary>
        static void Realise(ItemsView view)
        {
            // Every item gets a view at once, while the Android collection view makes views only
            // for items scrolled into sight and reuses them.
            var realised = Realised.GetValue(view, v => new List<Element>());
            foreach (var old in realised)
                view.RemoveLogicalChild(old);
            realised.Clear();
            var items = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            // Only EmptyViewTemplate is used; an EmptyView set without a template shows nothing
            // here, unlike Xamarin.Forms.
            if (items.Count == 0 && view.EmptyViewTemplate != null)
                realised.Add((Element)view.EmptyViewTemplate.CreateContent());
            foreach (var item in items)
            {
                var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                var content = (Element)template.CreateContent();
                content.BindingContext = item;
                realised.Add(content);
            }
            foreach (var content in realised)
            {
                view.AddLogicalChild(content);
                Prepare(content);
            }
        }

        /// <summary>Asks the page whether to follow the link, then loads it; false when the page cancels it.</summary>
        public static bool Navigate(WebView webView, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)webView).SendNavigating(navigating);
            if (navigating.Cancel)
                return false;
            Loaded.AddOrUpdate(webView, url);
            ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            return true;
        }

        class EffectControlProvider : IEffectControlProvider
        {
            readonly ViewGroup _container;

            public EffectControlProvider(ViewGroup container) => _container = container;

            public void RegisterEffect(Effect effect)
            {
                if (effect is PlatformEffect<ViewGroup, global::Android.Views.View> platformEffect)
                {
                    typeof(PlatformEffect<ViewGroup, global::Android.Views.View>).GetMethod("SetContainer", Any)?.Invoke(platformEffect, new object[] { _container });
                    // Effects get a null Control here; Xamarin.Forms hands them the renderer's
                    // native control.
                    typeof(PlatformEffect<ViewGroup, global::Android.Views.View>).GetMethod("SetControl", Any)?.Invoke(platformEffect, new object[] { null });
                }
            }
        }
    }
}
