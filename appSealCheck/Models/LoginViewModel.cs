/*
 * Drives the login page. The login command checks that both fields are filled and disables the
 * form while UserService posts the credentials. It then either shows the server's text as an
 * alert, or parses the JSON user, stores its name and role in LogIn, saves the photo path, and
 * opens OptionsPage modally. The remember box, the remembered email and password, and the photo
 * path all live in the application's properties. The reset command posts only the email and shows
 * whatever the server replies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using appSealCheck.Services;
using appSealCheck.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace appSealCheck.Models
{
    public class LoginViewModel : ObservableObject
    {
        private string emailTxt;
        private string passwordTxt;
        private bool isEnabledTxt = true;
        private bool isRunningTxt;
        private bool isVisibleTxt;

        public LoginViewModel()
        {
            // LoginPage builds a new view model on each tap, so the remembered pair and the box
            // live in the application's properties, where every instance sees them.
            if (Properties.TryGetValue("EmailTxt", out object mail))
                emailTxt = (string)mail;
            if (Properties.TryGetValue("PasswordTxt", out object password))
                passwordTxt = (string)password;
            LoginCommand = new Command(async () => await Login());
            EmailKeyCommand = new Command(async () => await ResetPassword());
        }

        private static IDictionary<string, object> Properties => Application.Current.Properties;

        public string EmailTxt { get => emailTxt; set => SetProperty(ref emailTxt, value); }
        public string PasswordTxt { get => passwordTxt; set => SetProperty(ref passwordTxt, value); }
        public bool IsEnabledTxt { get => isEnabledTxt; set => SetProperty(ref isEnabledTxt, value); }
        public bool IsRunningTxt { get => isRunningTxt; set => SetProperty(ref isRunningTxt, value); }
        public bool IsVisibleTxt { get => isVisibleTxt; set => SetProperty(ref isVisibleTxt, value); }

        /// <summary>
        /// Has no backing field: the value is read straight from the properties and is false when
        /// the key is missing. PropertyChanged is raised by hand because SetProperty needs a field.
        /// </summary>
        public bool RecordarCheck
        {
            get => Properties.TryGetValue("RecordarCheck", out object check) && (bool)check;
            set { Properties["RecordarCheck"] = value; OnPropertyChanged(); }
        }

        public ICommand LoginCommand { get; }
        public ICommand EmailKeyCommand { get; }

        private async Task Login()
        {
            if (string.IsNullOrEmpty(EmailTxt) || string.IsNullOrEmpty(PasswordTxt))
            {
                await Application.Current.MainPage.DisplayAlert("Iniciar sesión", "Ingrese su correo y su contraseña.", "Ok");
                return;
            }

            // The three flags are restored once the call returns. Post turns network exceptions
            // into text, so the form is re-enabled after a failure too.
            IsEnabledTxt = false;
            IsRunningTxt = true;
            IsVisibleTxt = true;
            string respuesta = await new UserService().Login(EmailTxt, PasswordTxt);
            IsEnabledTxt = true;
            IsRunningTxt = false;
            IsVisibleTxt = false;

            // The server answers the user as JSON, or the reason why not as text.
            if (!respuesta.StartsWith("{"))
            {
                await Application.Current.MainPage.DisplayAlert("Iniciar sesión", respuesta, "Ok");
                return;
            }
            // ToObject fills User's properties by matching key names. Keys that User lacks, such
            // as PathPhotoUsers, are read from the same object separately.
            JObject reply = JObject.Parse(respuesta);
            User user = reply.ToObject<User>();
            LogIn.username = user.Username;
            LogIn.rol_name = user.NombreRol;
            Properties["PathPhotoUsers"] = (string)reply["PathPhotoUsers"];
            // The credentials are written only after a successful login. Logging in again with the
            // box unticked removes them.
            if (RecordarCheck)
            {
                Properties["EmailTxt"] = EmailTxt;
                Properties["PasswordTxt"] = PasswordTxt;
            }
            else
            {
                Properties.Remove("EmailTxt");
                Properties.Remove("PasswordTxt");
            }
            await Application.Current.MainPage.Navigation.PushModalAsync(new OptionsPage(user));
        }

        /// <summary>
        /// The reply is shown as it comes; the code does not tell success from failure.
        /// </summary>
        private async Task ResetPassword()
        {
            if (string.IsNullOrEmpty(EmailTxt))
            {
                await Application.Current.MainPage.DisplayAlert("Recuperar contraseña", "Ingrese su correo.", "Ok");
                return;
            }
            string respuesta = await new UserService().ResetPassword(EmailTxt);
            await Application.Current.MainPage.DisplayAlert("Recuperar contraseña", respuesta, "Ok");
        }
    }
}
