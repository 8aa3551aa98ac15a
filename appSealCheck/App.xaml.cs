/*
 * Starts the app on the login page, wrapped in a navigation page.
 */
using appSealCheck.Views;
using Xamarin.Forms;

namespace appSealCheck
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new LoginPage());
        }
    }
}
