/*
 * Looks up a seal number on the server. The verify button posts it through
 * CaptureManager.BuscarSello and writes one of three outcomes to lblResultado: a not-registered
 * message, the stored capture's container, date and location, or the reply text itself. The page
 * opens with the given seal already in the box.
 */
using System;
using appSealCheck.Class;
using appSealCheck.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace appSealCheck.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerificationPage : ContentPage
    {
        public User actualUser;

        public VerificationPage(User user, string seal)
        {
            InitializeComponent();
            actualUser = user;
            lblNombreUser.Text = user.Username + " [VERIFICACION]";
            txtSello.Text = seal;
        }

        private async void btnVerificar_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtSello.Text))
            {
                await DisplayAlert("Verificar", "Ingrese el número de sello.", "Ok");
                return;
            }

            // The server answers the stored capture as JSON, "NO" for an unknown seal, or the
            // error's text.
            string respuesta = await new CaptureManager().BuscarSello(txtSello.Text);
            if (respuesta == "NO")
            {
                lblResultado.Text = "El sello " + txtSello.Text + " no está registrado.";
            }
            else if (respuesta.StartsWith("{"))
            {
                // Json.NET maps the reply's fields onto Capture by name. The date is shown on a
                // 24-hour clock, so 5:07 pm appears as 17:07:00.
                Capture captura = JsonConvert.DeserializeObject<Capture>(respuesta);
                lblResultado.Text = "Contenedor: " + captura.ContainerNumber + "\nFecha: " + captura.Fecha.ToString("yyyy-MM-dd HH:mm:ss")
                    + "\nUbicación: " + captura.DescLocation;
            }
            else
            {
                lblResultado.Text = respuesta;
            }
        }

        private async void btnRegresar_Clicked(object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
