/*
 * Main menu: two buttons push the ID entry and settings pages onto the navigation stack. The other
 * two hand the store addresses in clsGeneral.AppUri and clsGeneral.DevUri to the platform, which
 * opens them outside the app.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Natija
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        async void BtnResult_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EnterIDPage());
        }

        async void BtnSettings_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }

        void BtnRate_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(clsGeneral.AppUri));
        }

        void BtnMore_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(clsGeneral.DevUri));
        }
    }
}
