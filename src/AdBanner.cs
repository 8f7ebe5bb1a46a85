using Xamarin.Forms;

namespace Natija
{
    // The platform's ad service draws the banner.
    public class AdBanner : View
    {
        public enum Sizes { SmartBannerPortrait, MediumRectangle }

        public Sizes Size { get; set; }
        public string AdUnitId { get; set; }
    }

    public class MyWebView : WebView
    {
    }
}
