/*
 * Shows a photo-review page for a user: it fills in the user's name, role and stored photo, then
 * loads a second image from a source string that may carry a prefix saying whether it is a URI or
 * a file path. The back button closes the page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using appSealCheck.Models;

namespace appSealCheck.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFoto : ContentPage
    {
        public User actualUser;
        public ViewFoto(User user, string sourceImage)
        {
            InitializeComponent();

            this.BindingContext = user;

            actualUser = user;

            lblNombreUser.Text = actualUser.Username.ToString();
            lblNombreRol.Text = actualUser.NombreRol.ToString() + " [REVISION DE FOTOS]";

            // The user's photo loads only when the app property exists, as that folder path plus
            // the user's Foto value.
            if (App.Current.Properties.ContainsKey("PathPhotoUsers"))
            {
                imgUser.Source = App.Current.Properties["PathPhotoUsers"].ToString() + user.Foto;
            }

            if (sourceImage.Contains("Uri:"))
            {
                sourceImage = sourceImage.Substring(5);
                newImage.Source = ImageSource.FromUri(new Uri(sourceImage));
            }
            else
            if (sourceImage.Contains("File:"))
            {
                sourceImage = sourceImage.Substring(6);
                newImage.Source = ImageSource.FromFile(sourceImage);
            }
            else
            {
                newImage.Source = ImageSource.FromFile(sourceImage);
            }
        }


        async private void btnRegresar_Clicked(object sender, EventArgs e)
        {
            // This pops the top modal page, so it expects this page to have been shown modally.
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

    }
}
