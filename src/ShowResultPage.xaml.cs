/*
 * Shows the result site in a web view above a banner ad. Every navigation turns the loading
 * indicator on. A link ending in .pdf is cancelled and opened on a pdfPage instead. Each finished
 * load fills the site's first text box with the ID given to the constructor, which is kept in a
 * field for that handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Natija
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowResultPage : ContentPage
    {
        string id;

        public ShowResultPage(string id)
        {
            InitializeComponent();
            this.id = id;
            webview.Navigated += Webview_Navigated;
            webview.Navigating += Webview_Navigating;

            bottombanner.Size = AdBanner.Sizes.SmartBannerPortrait;
            // Only Android and iOS get an ad unit, so on any other platform AdUnitId stays null.
            if (Device.RuntimePlatform == "Android")
            {
                bottombanner.AdUnitId = "YOUR_ANDROID_AD_UNIT_ID";
            }
            if (Device.RuntimePlatform == "iOS")
            {
                bottombanner.AdUnitId = "YOUR_IOS_AD_UNIT_ID";
            }
        }

        private async void Webview_Navigating(object sender, WebNavigatingEventArgs e)
        {
            indicator.IsVisible = true;
            indicator.IsRunning = true;
            // The printable result opens in its own page.
            if (e.Url.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                // Cancelling means no Navigated event follows, so the indicator turned on above
                // has to be hidden here.
                e.Cancel = true;
                indicator.IsVisible = false;
                indicator.IsRunning = false;
                await Navigation.PushAsync(new pdfPage(e.Url));
            }
        }

        private void Webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
            indicator.IsVisible = false;
            indicator.IsRunning = false;
            // The user types only the verification code.
            webview.Eval("var box = document.querySelector('input[type=text]'); if (box) box.value = '" + id + "';");
        }
    }
}
