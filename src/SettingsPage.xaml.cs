/*
 * Settings page for editing a saved user name and password. The constructor makes the eye image
 * toggle password masking, sets up the ad banner and fills both fields from storage. Saving writes
 * the name to application properties and the password to the secure store, then persists the
 * properties and shows a confirmation.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Natija
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The current image file tells the state: eye.png means the text is masked, so a tap
            // unmasks it and swaps the icon, and the next tap reverses both.
            tapGestureRecognizer.Tapped += (s, e) => {
                // handle the tap
                if ((eye.Source as FileImageSource).File == "eye.png")
                {
                    eye.Source = "eyeOff.png";
                    txtPassword.IsPassword = false;
                }
                else
                {
                    eye.Source = "eye.png";
                    txtPassword.IsPassword = true;
                }
            };
            eye.GestureRecognizers.Add(tapGestureRecognizer);

            //ads
            bottombanner.Size = AdBanner.Sizes.MediumRectangle;

            if (Device.RuntimePlatform == "Android")
            {
                bottombanner.AdUnitId = "YOUR_ANDROID_AD_UNIT_ID";
            }

            if (Device.RuntimePlatform == "iOS")
            {
                bottombanner.AdUnitId = "YOUR_IOS_AD_UNIT_ID";
            }

            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                txtUserName.Text = Xamarin.Forms.Application.Current.Properties["UserName"].ToString();
            else
                txtUserName.Text = "";

            // A password still held in Properties takes precedence over the secure store, and a
            // null from the store leaves the field empty.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Password"))
                txtPassword.Text = Xamarin.Forms.Application.Current.Properties["Password"].ToString();
            else
                txtPassword.Text = DependencyService.Get<ISecureStore>().Get("Password") ?? "";
        }

        async void btnSave_Clicked(System.Object sender, System.EventArgs e)
        {
            Xamarin.Forms.Application.Current.Properties["UserName"] = txtUserName.Text;
            DependencyService.Get<ISecureStore>().Set("Password", txtPassword.Text);
            // Removing the Properties copy leaves the password only in the secure store, so the
            // constructor reads it from there next time.
            Xamarin.Forms.Application.Current.Properties.Remove("Password");
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();

            await DisplayAlert("تم", "تم حفظ بيانات الدخول", "حسنا");
        }
    }
}
