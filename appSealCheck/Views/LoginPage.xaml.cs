/*
 * Login screen code-behind: the login button and the reset-password label each copy the two entry
 * fields into a newly created LoginViewModel and run one of its commands. Each action uses that
 * fresh view model, not the one set as the page's binding context.
 */
using appSealCheck.Models;
using appSealCheck.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace appSealCheck.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            txtMail.Text = "";
            txtPassword.Text = "";
            this.BindingContext = new LoginViewModel();

            // The tap handler is attached once, when the page is constructed.
            lblClickResetFunc();
        }

        private void lblClickResetFunc()
        {
            lblClickResetPassword.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() =>
            {
                // Null text is turned into an empty string so the ToString calls below cannot
                // throw.
                if (string.IsNullOrEmpty(txtMail.Text)) txtMail.Text = "";
                if (string.IsNullOrEmpty(txtPassword.Text)) txtPassword.Text = "";

                var vm = new LoginViewModel()
                {
                    EmailTxt = txtMail.Text.ToString(),
                    PasswordTxt = txtPassword.Text.ToString(),
                };
                // The page itself is the command parameter.
                vm.EmailKeyCommand.Execute(this);
            }) });
        }
        private void BtnLogin_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtMail.Text)) txtMail.Text = "";
            if (string.IsNullOrEmpty(txtPassword.Text)) txtPassword.Text = "";

            var vm = new LoginViewModel()
            {
                EmailTxt = txtMail.Text.ToString(),
                PasswordTxt = txtPassword.Text.ToString(),
            };
            // The clicked button is passed on as the command parameter.
            vm.LoginCommand.Execute(sender);
        }
    }
}
