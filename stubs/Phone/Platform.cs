// Stand-in for the phone platform: starts the real App on Xamarin.Forms without a renderer.
// Shared by the terminal program and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Natija.Phone
{
    public static class Platform
    {
        public static string PropertiesFile = Path.Combine(AppContext.BaseDirectory, "properties.json");
        public static List<string> OpenedUris = new List<string>();
        public static int AdsShown;
        // The caller answers each alert with args.SetResult.
        public static event Action<AlertArguments> Alert;

        static readonly object subscriber = new object();

        public static App Start(string runtimePlatform = "Android")
        {
            var services = new Services(runtimePlatform);
            Device.PlatformServices = services;
            Device.Info = new Info();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            DependencyService.RegisterSingleton<IDeserializer>(new Deserializer());
            DependencyService.RegisterSingleton<IAdInterstitial>(new Interstitial());
            DependencyService.RegisterSingleton<ISecureStore>(new SecureStore());
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => Alert?.Invoke(args));

            var app = new App();
            var navigation = (NavigationPage)app.MainPage;
            navigation.Pushed += (s, e) =>
            {
                var stack = navigation.Navigation.NavigationStack;
                // A real renderer raises Appearing and Disappearing; with no renderer here, pushes
                // and pops send them by hand, to the page left behind first.
                stack[stack.Count - 2].SendDisappearing();
                Show(e.Page);
            };
            navigation.Popped += (s, e) =>
            {
                e.Page.SendDisappearing();
                Show(navigation.CurrentPage);
            };
            navigation.IsPlatformEnabled = true;
            Show(navigation.CurrentPage);
            return app;
        }

        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        // A page load in the web view: Navigating, then Navigated unless cancelled.
        public static void Load(WebView web, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)web).SendNavigating(navigating);
            if (!navigating.Cancel)
            {
                web.Source = source;
                ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            }
        }

        // Every view of a page, in the order of its markup.
        public static IEnumerable<Element> Views(Element element)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (Element view in Views(child))
                    yield return view;
            }
        }

        class Services : IPlatformServices, ISystemResourcesProvider
        {
            public Services(string runtimePlatform) { RuntimePlatform = runtimePlatform; }

            public string RuntimePlatform { get; }
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            /// <summary>
            /// Runs the action at once on the calling thread, where a phone queues it to its UI
            /// thread.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();

            public void OpenUriAction(Uri uri)
            {
                // Records and prints the address instead of opening it outside the app as
                // Device.OpenUri does on a phone.
                OpenedUris.Add(uri.ToString());
                Console.WriteLine("[open] " + uri);
            }

            // Nothing here draws, animates or stores files, so these are not needed.
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }

        class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        // Keeps Application.Properties in PropertiesFile.
        class Deserializer : IDeserializer
        {
            public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
                Task.FromResult<IDictionary<string, object>>(File.Exists(PropertiesFile)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PropertiesFile))
                    : new Dictionary<string, object>());

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                File.WriteAllText(PropertiesFile, JsonConvert.SerializeObject(properties));
                return Task.CompletedTask;
            }
        }

        // The device's secure storage (Keystore, Keychain): a file a key.
        class SecureStore : ISecureStore
        {
            /// <summary>
            /// Each value is plain text in a file named PropertiesFile plus the key, where Keystore
            /// and Keychain keep it in protected system storage; a key never set gives null.
            /// </summary>
            public string Get(string key) => File.Exists(PropertiesFile + key) ? File.ReadAllText(PropertiesFile + key) : null;
            public void Set(string key, string value) => File.WriteAllText(PropertiesFile + key, value);
        }

        // The platform's interstitial ad service: only says what it would show.
        class Interstitial : IAdInterstitial
        {
            public void ShowAd()
            {
                AdsShown++;
                Console.WriteLine("[interstitial ad shown]");
            }
        }
    }
}
