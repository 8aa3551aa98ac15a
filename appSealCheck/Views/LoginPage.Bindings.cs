/*
 * Builds the login form's controls in code and binds each one, by property name, to a
 * LoginViewModel member, then stacks them as the page content. The bindings resolve against
 * whatever BindingContext the page is given.
 */
using appSealCheck.Models;
using Xamarin.Forms;

namespace appSealCheck.Views
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Assigns the txtMail, txtPassword, lblClickResetPassword and BtnLogin fields, so it must
        /// run before any code reads them.
        /// </summary>
        private void InitializeComponentBindings()
        {
            txtMail = new Entry();
            txtMail.SetBinding(Entry.TextProperty, nameof(LoginViewModel.EmailTxt));
            // The same IsEnabledTxt flag also drives the password and checkbox, disabling all
            // three inputs together.
            txtMail.SetBinding(VisualElement.IsEnabledProperty, nameof(LoginViewModel.IsEnabledTxt));

            txtPassword = new Entry();
            txtPassword.SetBinding(Entry.TextProperty, nameof(LoginViewModel.PasswordTxt));
            txtPassword.SetBinding(VisualElement.IsEnabledProperty, nameof(LoginViewModel.IsEnabledTxt));

            var rememberCheck = new CheckBox();
            rememberCheck.SetBinding(VisualElement.IsEnabledProperty, nameof(LoginViewModel.IsEnabledTxt));
            rememberCheck.SetBinding(CheckBox.IsCheckedProperty, nameof(LoginViewModel.RecordarCheck));

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(LoginViewModel.IsRunningTxt));
            // Spinning and visibility are bound to separate properties, so the view model must set
            // both.
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginViewModel.IsVisibleTxt));

            lblClickResetPassword = new Label();

            BtnLogin = new ImageButton();

            // Children appear top to bottom in this order.
            Content = new StackLayout
            {
                Children =
                {
                    txtMail,
                    txtPassword,
                    rememberCheck,
                    busyIndicator,
                    lblClickResetPassword,
                    BtnLogin
                }
            };
        }
    }
}
