// Stand-in for the phone platform: a terminal that shows the real App's pages as text and takes
// typed commands in place of taps.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Natija.Phone
{
    class Program : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly AutoResetEvent idle = new AutoResetEvent(false);
        int running;
        readonly Dictionary<WebView, List<string>> scripts = new Dictionary<WebView, List<string>>();
        NavigationPage navigation;
        AlertArguments alert;
        string shown;

        /// <summary>
        /// Runs every posted continuation on the loop in Run, unlike the base
        /// SynchronizationContext, which hands it to the thread pool.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        // The next typed line waits until the app's async handlers have ended.
        public override void OperationStarted() => running++;

        /// <summary>
        /// The base class does nothing here; the decrement is queued, so continuations posted
        /// earlier run before running can reach zero.
        /// </summary>
        public override void OperationCompleted() => queue.Add(() => running--);

        static void Main(string[] args) => new Program().Run(args.Length > 0 ? args[0] : "Android");

        void Run(string runtimePlatform)
        {
            SetSynchronizationContext(this);
            Platform.Alert += args =>
            {
                alert = args;
                Console.WriteLine("[alert] " + args.Title + ": " + args.Message + " [" + args.Accept + "] [" + args.Cancel + "]");
            };
            navigation = (NavigationPage)Platform.Start(runtimePlatform).MainPage;
            new Thread(() =>
            {
                for (string line; idle.WaitOne() && (line = Console.ReadLine()) != null;)
                {
                    string command = line.Trim();
                    queue.Add(() => Command(command));
                }
                queue.Add(() => Environment.Exit(0));
            }) { IsBackground = true }.Start();
            while (true)
            {
                if (queue.Count == 0 && alert == null && running == 0)
                    Print();
                if (queue.Count == 0 && (alert != null || running == 0))
                    idle.Set();
                queue.Take()();
            }
        }

        void Command(string line)
        {
            if (alert != null)
            {
                var answered = alert;
                alert = null;
                answered.SetResult(line == answered.Accept);
                return;
            }
            string verb = line.Split(' ')[0], rest = line.Substring(verb.Length).Trim();
            Page page = navigation.CurrentPage;
            var views = Platform.Views(page).ToList();
            if (verb == "tap" && views.OfType<Button>().FirstOrDefault(b => b.Text == rest) is Button button)
                ((IButtonController)button).SendClicked();
            else if (verb == "tap" && views.OfType<Image>().FirstOrDefault(i => (i.Source as FileImageSource)?.File == rest) is Image image)
                foreach (var tap in image.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped(image);
            else if (verb == "type" && views.OfType<Entry>().FirstOrDefault(e => rest.StartsWith(NameOf(page, e) + " ") || rest.StartsWith(e.Placeholder + " ")) is Entry entry)
                entry.Text = rest.Substring((rest.StartsWith(NameOf(page, entry) + " ") ? NameOf(page, entry) : entry.Placeholder).Length + 1);
            else if (verb == "load" && views.OfType<WebView>().FirstOrDefault() is WebView web && rest != "")
                Platform.Load(web, rest);
            else if (verb == "back" && navigation.Navigation.NavigationStack.Count > 1)
                navigation.PopAsync();
            else if (verb == "quit")
                Environment.Exit(0);
            else
                Console.WriteLine("can't do that here: " + line + " (commands: tap, type, load, back, quit)");
        }

        static string NameOf(Page page, Element view) =>
            page.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(f => f.GetValue(page) == view)?.Name;

        void Print()
        {
            Page page = navigation.CurrentPage;
            var lines = new List<string> { "== " + page.Title + " ==" };
            foreach (Element view in Platform.Views(page))
            {
                if (view is Label label)
                    lines.Add(label.Text);
                else if (view is Entry entry)
                    lines.Add("[entry " + NameOf(page, entry) + " / " + entry.Placeholder + "] " + (entry.IsPassword ? new string('•', (entry.Text ?? "").Length) : entry.Text));
                else if (view is Button button)
                    lines.Add("[button] " + button.Text);
                else if (view is Image image && image.Source is FileImageSource file)
                    lines.Add("[image] " + file.File + (File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", file.File)) ? "" : " (missing)"));
                else if (view is WebView web)
                {
                    if (!scripts.ContainsKey(web))
                    {
                        scripts[web] = new List<string>();
                        ((IWebViewController)web).EvalRequested += (s, e) => scripts[web].Add(e.Script);
                    }
                    lines.Add("[web] " + (web.Source as UrlWebViewSource)?.Url);
                    lines.AddRange(scripts[web].Select(script => "[script] " + script));
                }
                else if (view is ActivityIndicator indicator)
                    lines.Add("[indicator] " + (indicator.IsVisible && indicator.IsRunning ? "loading" : "hidden"));
                else if (view is AdBanner banner)
                    lines.Add("[ad banner] " + banner.Size + " " + banner.AdUnitId);
            }
            string text = string.Join(Environment.NewLine, lines);
            if (text != shown)
                Console.WriteLine(Environment.NewLine + (shown = text) + Environment.NewLine);
        }
    }
}
