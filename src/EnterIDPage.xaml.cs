/*
 * Collects an ID, keeps it in the app's persisted properties, checks the app version, then opens a
 * results page for that ID. The constructor wires the button and picks the banner ad unit per
 * platform. OnAppearing shows an interstitial and refills the box from the saved ID. The click
 * handler saves the ID, stores fetched version details in shared static state, and stops on
 * Android when a new download URL exists; otherwise it passes the ID with ASCII digits to the next
 * page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Natija {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterIDPage : ContentPage {
        IAdInterstitial adInterstitial;
        public EnterIDPage() {
            InitializeComponent();
            BtnNext.Clicked += BtnNext_Clicked;
            bottombanner.Size = AdBanner.Sizes.SmartBannerPortrait;
            // Resolved once here and used on every appearance in OnAppearing.
            adInterstitial = DependencyService.Get<IAdInterstitial>();
            if (Device.RuntimePlatform == Device.Android) {
                bottombanner.AdUnitId = "ANDROID_AD_UNIT_ID";
            }
            if (Device.RuntimePlatform == Device.iOS) {
                bottombanner.AdUnitId = "IOS_AD_UNIT_ID";
            }
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            adInterstitial.ShowAd();
            // Empty until an ID has been saved, so the box starts blank on first run.
            TxtID.Text = Application.Current.Properties.ContainsKey("ID") ? Application.Current.Properties["ID"].ToString() : "";
        }
        private async void BtnNext_Clicked(object sender, EventArgs e) {
            try {
                if (string.IsNullOrEmpty(TxtID.Text)) {
                    await DisplayAlert("رقم الهوية", "عفوا ادخل رقم الهوية", "حسنا");
                    return;
                }
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("يرجي الانتظار ...");
                // Saved before the version check, so the ID is kept even if the check throws or
                // the user is sent to download.
                Application.Current.Properties["ID"] = TxtID.Text;
                await Application.Current.SavePropertiesAsync();
                clsGeneral.versionDetails = await clsFunctions.ReadVersion();
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                // Only Android is blocked; on iOS a non-empty NewUrl is ignored and navigation
                // goes on.
                if (Device.RuntimePlatform == Device.Android && !string.IsNullOrEmpty(clsGeneral.versionDetails.NewUrl)) {
                    bool answer = await DisplayAlert("تنبيه", "عفوا يوجد نسخة جديدة من التطبيق هذا النسخة غير مدعومة الآن", "تحميل النسخة الجديدة", "لا");
                    if (answer) {
                        Device.OpenUri(new Uri(clsGeneral.versionDetails.NewUrl));
                    }
                    return;
                }
                await Navigation.PushAsync(new ShowResultPage(ConvertNumbers(TxtID.Text)));
            }
            catch (Exception ex) {
                // Hides the spinner in case the exception came after ShowLoading but before
                // HideLoading.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                await DisplayAlert("خطأ", ex.Message, "حسنا");
            }
        }
        /// <summary>
        /// Swaps each Arabic-Indic digit for its ASCII digit and leaves other characters alone, so
        /// "١٢٣" becomes "123".
        /// </summary>
        public string ConvertNumbers(string input) {
            if (input.Contains("٠")) {
                input = input.Replace("٠", "0");
            }
            if (input.Contains("١")) {
                input = input.Replace("١", "1");
            }
            if (input.Contains("٢")) {
                input = input.Replace("٢", "2");
            }
            if (input.Contains("٣")) {
                input = input.Replace("٣", "3");
            }
            if (input.Contains("٤")) {
                input = input.Replace("٤", "4");
            }
            if (input.Contains("٥")) {
                input = input.Replace("٥", "5");
            }
            if (input.Contains("٦")) {
                input = input.Replace("٦", "6");
            }
            if (input.Contains("٧")) {
                input = input.Replace("٧", "7");
            }
            if (input.Contains("٨")) {
                input = input.Replace("٨", "8");
            }
            if (input.Contains("٩")) {
                input = input.Replace("٩", "9");
            }
            return input;
        }

    }
}
