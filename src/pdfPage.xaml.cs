/*
 * Shows a page that loads the given address in a web view above a bottom ad banner, and keeps a
 * busy indicator spinning from when each navigation starts until it finishes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Natija
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pdfPage : ContentPage
    {
        public pdfPage(string url)
        {
            InitializeComponent();

            webview.Source = url;
            webview.Navigated += Webview_Navigated;
            webview.Navigating += Webview_Navigating;

            bottombanner.Size = AdBanner.Sizes.SmartBannerPortrait;

            // Only Android and iOS get an ad unit id here; on any other platform this constructor
            // sets none.
            if (Device.RuntimePlatform == "Android")
            {
                bottombanner.AdUnitId = "YOUR_ANDROID_AD_UNIT_ID";
            }
            if (Device.RuntimePlatform == "iOS")
            {
                bottombanner.AdUnitId = "YOUR_IOS_AD_UNIT_ID";
            }
        }

        private void Webview_Navigating(object sender, WebNavigatingEventArgs e)
        {
            indicator.IsVisible = true;
            indicator.IsRunning = true;

        }

        /// <summary>
        /// Hides and stops the indicator that Webview_Navigating turned on.
        /// </summary>
        private void Webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
            indicator.IsVisible = false;
            indicator.IsRunning = false;
        }
    }
}
