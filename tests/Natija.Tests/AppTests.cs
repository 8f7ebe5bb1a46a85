using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Natija.Phone;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Natija.Tests
{
    // Each test starts the real App on the stand-in platform, with its own version server.
    public class AppTests : IDisposable
    {
        readonly HttpListener server = new HttpListener();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly NavigationPage navigation;
        string version = "{}";
        bool answer;

        public AppTests()
        {
            // Port 0 makes the system pick a free port; the probe is stopped at once so
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    var context = await server.GetContextAsync();
                    // Every path gets whatever version holds at that moment, so a test can change
                    // the reply between steps.
                    context.Response.Close(Encoding.UTF8.GetBytes(version), false);
                }
            });
            clsGeneral.VersionUrl = $"http://127.0.0.1:{port}/version.json";
            // A new temp file per test keeps a saved ID or saved settings from reaching the next
            // test.
            Platform.PropertiesFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            Platform.OpenedUris.Clear();
            Platform.Alert += OnAlert;
            navigation = (NavigationPage)Platform.Start().MainPage;
        }

        void OnAlert(AlertArguments alert)
        {
            alerts.Add(alert);
            // Completing the alert's task at once lets the page's awaiting handler continue
            // without a user.
            alert.SetResult(answer);
        }

        public void Dispose()
        {
            Platform.Alert -= OnAlert;
            server.Close();
        }

        const string Result = "الاستعلام عن النتيجة", Settings = "حفظ بيانات الدخول";

        List<T> Views<T>() => Platform.Views(navigation.CurrentPage).OfType<T>().ToList();

        void Tap(string text) => ((IButtonController)Views<Button>().Single(b => b.Text == text)).SendClicked();

        /// <summary>
        /// Polls every 20 ms for at most 250 tries, about 5 seconds, then asserts, so a timeout
        /// fails the test instead of hanging.
        /// </summary>
        static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++)
                await Task.Delay(20);
            Assert.True(condition());
        }

        void EnterID(string id)
        {
            // Tap looks only at the current page, so the menu button is tapped only when the test
            // is not already on EnterIDPage.
            if (!(navigation.CurrentPage is EnterIDPage))
                Tap(Result);
            Views<Entry>().Single().Text = id;
            Tap("انتقال لصفحة رمز التحقق");
        }

        async Task<WebView> OpenResultPage(string id)
        {
            EnterID(id);
            await Until(() => navigation.CurrentPage is ShowResultPage);
            return Views<WebView>().Single();
        }

        static string Url(WebView web) => ((UrlWebViewSource)web.Source).Url;

        [Fact]
        public async Task MainPageButtonsOpenEachTarget()
        {
            Assert.IsType<MainPage>(navigation.CurrentPage);
            Tap("قيم التطبيق");
            Tap("المزيد من التطبيقات");
            // OpenedUris keeps call order, so index 0 is the rate button and index 1 the more-apps
            // button.
            Assert.StartsWith("https://play.google.com/store/apps/details", Platform.OpenedUris[0]);
            Assert.StartsWith("https://play.google.com/store/apps/developer", Platform.OpenedUris[1]);
            Tap(Result);
            Assert.IsType<EnterIDPage>(navigation.CurrentPage);
            // Returns to MainPage, because Tap searches only the current page for the settings
            // button.
            await navigation.PopAsync();
            Tap(Settings);
            Assert.IsType<SettingsPage>(navigation.CurrentPage);
        }

        [Fact]
        public async Task EnteredIDOpensResultPageAndIsKept()
        {
            // The ID is typed in Arabic-Indic digits.
            await OpenResultPage("١٢٣٤");
            await navigation.PopAsync();
            Assert.Equal("١٢٣٤", Views<Entry>().Single().Text);
            // A second Start builds a new App that reads Properties back from the same file, which
            // shows the ID was saved.
            Assert.Equal("١٢٣٤", Platform.Start().Properties["ID"]);
            Assert.Empty(alerts);
        }

        [Fact]
        public async Task EmptyIDNewVersionAndServerDownStayOnEnterIDPage()
        {
            EnterID("");
            await Until(() => alerts.Count == 1);
            Assert.Equal("رقم الهوية", alerts[0].Title);

            // A non-empty NewUrl with alerts accepted must make the app open that address.
            version = "{\"NewUrl\": \"https://example.com/new\"}";
            answer = true;
            EnterID("1");
            await Until(() => Platform.OpenedUris.Contains("https://example.com/new"));
            Assert.Equal("تنبيه", alerts[1].Title);

            var output = new StringWriter();
            Console.SetOut(output);
            // With the server stopped the version request fails, which must raise an error alert
            // and leave the user on EnterIDPage.
            server.Stop();
            EnterID("1");
            await Until(() => alerts.Count == 3);
            Assert.Equal("خطأ", alerts[2].Title);
            // The last loading line printed must be the hide, so the dialog does not stay up after
            // the failure.
            Assert.EndsWith("[loading hidden]", output.ToString().Trim());
            Assert.IsType<EnterIDPage>(navigation.CurrentPage);
        }

        [Fact]
        public async Task InterstitialShowsEachTimeEnterIDPageAppears()
        {
            int shown = Platform.AdsShown;
            await OpenResultPage("1");
            await navigation.PopAsync();
            // EnterIDPage appears once when pushed and again when the result page is popped, so
            // two ads are shown.
            Assert.Equal(shown + 2, Platform.AdsShown);
        }

        [Fact]
        public async Task ResultPageFillsIDAndOpensPdfLinks()
        {
            var web = await OpenResultPage("١٢٣٤");
            var scripts = new List<string>();
            ((IWebViewController)web).EvalRequested += (s, e) => scripts.Add(e.Script);
            Platform.Load(web, "http://site/results");
            // The Arabic-Indic digits typed in reach the script as '1234'.
            Assert.Contains("'1234'", scripts.Single(), StringComparison.Ordinal);

            Platform.Load(web, "http://site/r.PDF");
            await Until(() => navigation.CurrentPage is pdfPage);
            Assert.Equal("http://site/r.PDF", Url(Views<WebView>().Single()));
            // The result page's own web view keeps its address because the .pdf navigation was
            // cancelled.
            Assert.Equal("http://site/results", Url(web));
        }

        [Fact]
        public async Task PdfPageShowsIndicatorWhileNavigating()
        {
            Platform.Load(await OpenResultPage("1"), "http://site/r.pdf");
            await Until(() => navigation.CurrentPage is pdfPage);
            var web = Views<WebView>().Single();
            var indicator = Views<ActivityIndicator>().Single();
            Assert.Equal("http://site/r.pdf", Url(web));
            Platform.Load(web, "http://site/r.pdf");
            // A load that completes must leave the indicator hidden.
            Assert.False(indicator.IsVisible || indicator.IsRunning);
            ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "http://site/"));
            // A Navigating with no Navigated after it must leave the indicator showing.
            Assert.True(indicator.IsVisible && indicator.IsRunning);
        }

        [Fact]
        public async Task SettingsAreSavedAndEyeTogglesPassword()
        {
            Tap(Settings);
            Views<Entry>()[0].Text = "ali";
            Views<Entry>()[1].Text = "secret";
            Tap("حفظ");
            await Until(() => alerts.Count == 1);
            Assert.Equal("تم", alerts[0].Title);
            // The password must not appear in the properties file itself.
            Assert.DoesNotContain("secret", File.ReadAllText(Platform.PropertiesFile));
            Platform.Start();
            // After the restart a new SettingsPage shows both saved values again.
            Assert.Equal(new[] { "ali", "secret" }, Platform.Views(new SettingsPage()).OfType<Entry>().Select(e => e.Text));

            var eye = Views<Image>().Single();
            var password = Views<Entry>()[1];
            ((TapGestureRecognizer)eye.GestureRecognizers[0]).SendTapped(eye);
            Assert.False(password.IsPassword);
            Assert.Equal("eyeOff.png", ((FileImageSource)eye.Source).File);
            ((TapGestureRecognizer)eye.GestureRecognizers[0]).SendTapped(eye);
            Assert.True(password.IsPassword);
            Assert.Equal("eye.png", ((FileImageSource)eye.Source).File);
        }
    }
}
