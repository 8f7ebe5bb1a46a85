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
                    byte[] body = Encoding.UTF8.GetBytes(version);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            clsGeneral.VersionUrl = $"http://127.0.0.1:{port}/version.json";
            Platform.PropertiesFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            Platform.OpenedUris.Clear();
            Platform.Alert += OnAlert;
            navigation = (NavigationPage)Platform.Start().MainPage;
        }

        void OnAlert(AlertArguments alert)
        {
            alerts.Add(alert);
            alert.SetResult(answer);
        }

        public void Dispose()
        {
            Platform.Alert -= OnAlert;
            server.Close();
        }

        List<T> Views<T>() => Platform.Views(navigation.CurrentPage).OfType<T>().ToList();

        void Tap(string text) => ((IButtonController)Views<Button>().Single(b => b.Text == text)).SendClicked();

        static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++)
                await Task.Delay(20);
            Assert.True(condition());
        }

        async Task EnterID(string id)
        {
            if (!(navigation.CurrentPage is EnterIDPage))
                Tap("الاستعلام عن النتيجة");
            Views<Entry>().Single().Text = id;
            Tap("انتقال لصفحة رمز التحقق");
            await Task.Yield();
        }

        async Task OpenPdf(string url)
        {
            await EnterID("١٢٣٤");
            await Until(() => navigation.CurrentPage is ShowResultPage);
            Platform.Load(Views<WebView>().Single(), url);
            await Until(() => navigation.CurrentPage is pdfPage);
        }

        [Fact]
        public async Task MainPageButtonsOpenEachJob()
        {
            Assert.IsType<MainPage>(navigation.CurrentPage);
            Tap("قيم التطبيق");
            Tap("المزيد من التطبيقات");
            Assert.StartsWith("https://play.google.com/store/apps/details", Platform.OpenedUris[0]);
            Assert.StartsWith("https://play.google.com/store/apps/developer", Platform.OpenedUris[1]);
            Tap("الاستعلام عن النتيجة");
            Assert.IsType<EnterIDPage>(navigation.CurrentPage);
            await navigation.PopAsync();
            Tap("حفظ بيانات الدخول");
            Assert.IsType<SettingsPage>(navigation.CurrentPage);
        }

        [Fact]
        public async Task EnteredIDOpensResultPageAndIsKept()
        {
            await EnterID("١٢٣٤");
            await Until(() => navigation.CurrentPage is ShowResultPage);
            await navigation.PopAsync();
            Assert.Equal("١٢٣٤", Views<Entry>().Single().Text);
            Assert.Equal("١٢٣٤", Platform.Start().Properties["ID"]);
            Assert.Empty(alerts);
        }

        [Fact]
        public async Task EmptyIDNewVersionAndServerDownStayOnEnterIDPage()
        {
            await EnterID("");
            await Until(() => alerts.Count == 1);
            Assert.Equal("رقم الهوية", alerts[0].Title);

            version = "{\"NewUrl\": \"https://example.com/new\"}";
            answer = true;
            await EnterID("1");
            await Until(() => Platform.OpenedUris.Contains("https://example.com/new"));
            Assert.Equal("تنبيه", alerts[1].Title);

            var output = new StringWriter();
            Console.SetOut(output);
            server.Stop();
            await EnterID("1");
            await Until(() => alerts.Count == 3);
            Assert.Equal("خطأ", alerts[2].Title);
            Assert.EndsWith("[loading hidden]", output.ToString().Trim());
            Assert.IsType<EnterIDPage>(navigation.CurrentPage);
        }

        [Fact]
        public async Task InterstitialShowsEachTimeEnterIDPageAppears()
        {
            int shown = Platform.AdsShown;
            await EnterID("1");
            await Until(() => navigation.CurrentPage is ShowResultPage);
            await navigation.PopAsync();
            Assert.Equal(shown + 2, Platform.AdsShown);
        }

        [Fact]
        public async Task ResultPageFillsIDAndOpensPdfLinks()
        {
            await EnterID("١٢٣٤");
            await Until(() => navigation.CurrentPage is ShowResultPage);
            var web = Views<WebView>().Single();
            var scripts = new List<string>();
            ((IWebViewController)web).EvalRequested += (s, e) => scripts.Add(e.Script);
            Platform.Load(web, "http://noor.moe.gov.sa/results");
            Assert.Contains("'1234'", scripts.Single(), StringComparison.Ordinal);

            Platform.Load(web, "http://noor.moe.gov.sa/result.PDF");
            await Until(() => navigation.CurrentPage is pdfPage);
            Assert.Equal("http://noor.moe.gov.sa/result.PDF", ((UrlWebViewSource)Views<WebView>().Single().Source).Url);
            Assert.Equal("http://noor.moe.gov.sa/results", ((UrlWebViewSource)web.Source).Url);
        }

        [Fact]
        public async Task PdfPageShowsIndicatorWhileNavigating()
        {
            await OpenPdf("http://noor.moe.gov.sa/result.pdf");
            var web = Views<WebView>().Single();
            var indicator = Views<ActivityIndicator>().Single();
            Platform.Load(web, "http://noor.moe.gov.sa/result.pdf");
            Assert.False(indicator.IsVisible || indicator.IsRunning);
            ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "http://noor.moe.gov.sa/other.pdf"));
            Assert.True(indicator.IsVisible && indicator.IsRunning);
        }

        [Fact]
        public async Task SettingsAreSavedAndEyeTogglesPassword()
        {
            Tap("حفظ بيانات الدخول");
            Views<Entry>()[0].Text = "ali";
            Views<Entry>()[1].Text = "secret";
            Tap("حفظ");
            await Until(() => alerts.Count == 1);
            Assert.Equal("تم", alerts[0].Title);
            Platform.Start();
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
