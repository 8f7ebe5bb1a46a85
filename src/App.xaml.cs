/*
 * Sets per-platform store links in clsGeneral during construction, then shows MainPage inside a
 * NavigationPage; the lifecycle overrides do nothing.
 */
using Xamarin.Forms;

namespace Natija
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // On a platform other than iOS or Android, neither branch runs, so clsGeneral.AppUri
            // and DevUri keep whatever values they already had.
            if (Device.RuntimePlatform == "iOS")
            {
            clsGeneral.AppUri = "https://itunes.apple.com/app/id1000000001";
            clsGeneral.DevUri = "https://itunes.apple.com/developer/id1000000002";
            }
            if (Device.RuntimePlatform == "Android")
            {
                clsGeneral.AppUri = "https://play.google.com/store/apps/details?id=com.examplesoft.app";
                clsGeneral.DevUri = "https://play.google.com/store/apps/developer?id=Example+Soft";
            }
           // Wrapping MainPage in a NavigationPage gives pages pushed from it a navigation stack.
           MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
	}
}
