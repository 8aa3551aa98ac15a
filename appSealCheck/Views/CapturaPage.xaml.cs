/*
 * Records a new seal capture for a container. The camera button keeps the photo's path. The save
 * button checks that the container, seal number and photo are present, adds the last known
 * position and the current time, inserts the row locally for the user, and closes the modal page.
 * The row keeps FlagEnviado 0, so it is listed among the offline captures.
 */
using System;
using System.Globalization;
using appSealCheck.Class;
using appSealCheck.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace appSealCheck.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CapturaPage : ContentPage
    {
        public User actualUser;
        private string fotoSello;

        public CapturaPage(User user, string container)
        {
            InitializeComponent();
            actualUser = user;
            lblNombreUser.Text = user.Username + " [CAPTURA]";

            // A container chosen in the history is kept: the page only adds seals to it.
            txtContenedor.Text = container;
            // Only "" enables the entry; any other value, null included, leaves it disabled.
            txtContenedor.IsEnabled = container == "";
        }

        private async void btnFoto_Clicked(object sender, EventArgs e)
        {
            MediaFile foto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Sellos" });
            // A cancelled shot gives null, which keeps any photo taken earlier.
            if (foto != null)
            {
                fotoSello = foto.Path;
                imgSello.Source = ImageSource.FromFile(fotoSello);
            }
        }

        private async void btnGuardar_Clicked(object sender, EventArgs e)
        {
            // fotoSello stays null until a photo is taken, so nothing can be saved without one.
            if (string.IsNullOrEmpty(txtContenedor.Text) || string.IsNullOrEmpty(txtSello.Text) || fotoSello == null)
            {
                await DisplayAlert("Captura", "Ingrese el contenedor, el número de sello y la foto del sello.", "Ok");
                return;
            }

            // The sync sends these as text, so none is left null; the position stays empty where
            // the device knows none.
            Location posicion = await Geolocation.GetLastKnownLocationAsync();
            // The position uses the invariant culture: latitude 19.5 and longitude -99.1 become
            // "19.5,-99.1", whatever the device's decimal separator.
            CaptureRepository.Instancia.InsertCapture(new Capture
            {
                IdUser = actualUser.Id,
                ContainerNumber = txtContenedor.Text,
                PrimaryNumber = txtSello.Text,
                DescLocation = txtDescLocation.Text ?? "",
                Remarks = txtRemarks.Text ?? "",
                Location = posicion == null ? "" : string.Format(CultureInfo.InvariantCulture, "{0},{1}", posicion.Latitude, posicion.Longitude),
                Fecha = DateTime.Now,
                FotoSello = fotoSello,
                IsVisible = 1
            });
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private async void btnRegresar_Clicked(object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
