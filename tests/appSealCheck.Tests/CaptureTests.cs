/*
 * Tests capturing through OptionsPage and CapturaPage: saving a capture, the alert when the seal
 * photo is missing, hiding a container's rows, adding a seal from a selected row, opening photos
 * in ViewFoto, and leaving the app. Each test logs in afresh as Ana, user 1, on a new phone, so
 * captures from other tests are gone.
 */
using System;
using System.IO;
using System.Linq;
using appSealCheck.Class;
using appSealCheck.Models;
using appSealCheck.Views;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;
using static appSealCheck.Tests.AppDriver;

namespace appSealCheck.Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// Expects the success title of the sync alert.
        /// </summary>
        static void Sync(OptionsPage options)
        {
            Tap(options, "btnSincronizar");
            Assert.StartsWith("Sincronizado!", Alert());
        }

        /// <summary>
        /// Used below to tell whether a seal's row is on screen.
        /// </summary>
        static bool Shows(OptionsPage options, string text) =>
            HeadlessPlatform.Elements(options).OfType<Label>().Any(label => label.Text == text);

        /// <summary>
        /// Each group header is a button whose CommandParameter is the container number. Single
        /// fails if no button or more than one matches.
        /// </summary>
        static void TapHeader(OptionsPage options, string container) =>
            HeadlessPlatform.Touch(HeadlessPlatform.Elements(options).OfType<Button>().Single(button => container.Equals(button.CommandParameter)));

        [Fact]
        public void ASavedCaptureShowsInItsContainerGroupAsPendingWithTheThemesIcon()
        {
            OptionsPage options = Ana();
            Capture(options, "MSCU1234567", "S-100");
            Capture(options, "TGHU7654321", "S-200");
            // With no server the history's sync sends nothing.
            Environment.SetEnvironmentVariable("SEALCHECK_SERVER", "http://127.0.0.1:" + FreePort() + "/SEALCHECK/api/");
            // The icon name follows the theme, and the dark one ends in D. For each theme a new
            // OptionsPage is built and pushed as a modal page, and its own opening sync gives the
            // Sin conexión alert.
            foreach (var (theme, icon) in new[] { (OSAppTheme.Light, "ic_LoadOff"), (OSAppTheme.Dark, "ic_LoadOffD") })
            {
                HeadlessPlatform.Theme = theme;
                var history = new OptionsPage(options.actualUser);
                Application.Current.MainPage.Navigation.PushModalAsync(history);
                Assert.StartsWith("Sin conexión", Alert());
                // One key per container, in the order the captures were made here.
                Assert.Equal(new[] { "MSCU1234567", "TGHU7654321" }, Groups(history).Select(group => group.Key));
                Capture saved = Groups(history)["MSCU1234567"].Single();
                // A pending capture has FlagEnviado 0 and IsVisible 1. Remarks and location are
                // empty because the capture filled in neither.
                Assert.Equal(("S-100", "Puerta derecha", "", "", 0, 1, icon),
                    (saved.PrimaryNumber, saved.DescLocation, saved.Remarks, saved.Location, saved.FlagEnviado, saved.IsVisible, saved.IconoEnviado));
                // The photo is kept as a file, and FotoSello holds its path.
                Assert.True(File.Exists(saved.FotoSello));
            }
        }

        [Fact]
        public void WithoutASealPhotoTheCaptureGivesAnAlertAndSavesNothing()
        {
            OptionsPage options = Ana();
            // With no camera file set, btnFoto yields no photo.
            Environment.SetEnvironmentVariable("SEALCHECK_CAMERA", null);
            Tap(options, "btnCapturar");
            var captura = Top<CapturaPage>();
            Field<Entry>(captura, "txtContenedor").Text = "MSCU1234567";
            Field<Entry>(captura, "txtSello").Text = "S-100";
            Tap(captura, "btnFoto");
            Tap(captura, "btnGuardar");
            Assert.Equal("Captura: Ingrese el contenedor, el número de sello y la foto del sello.", Alert());
            // The save is refused: the page stays on top and user 1 has no stored capture.
            Assert.Same(captura, HeadlessPlatform.CurrentPage);
            Assert.Empty(CaptureRepository.Instancia.GetAllCaptures(1));
        }

        [Fact]
        public void TheGroupHeaderButtonHidesAndShowsTheRowsOfItsContainer()
        {
            OptionsPage options = Ana();
            Capture(options, "MSCU1234567", "S-100");
            Capture(options, "TGHU7654321", "S-200");
            Sync(options);

            // Tapping a header hides only that container's rows and stores IsVisible 0 on its
            // capture. A second tap shows them again.
            TapHeader(options, "MSCU1234567");
            Assert.False(Shows(options, "S-100"));
            Assert.True(Shows(options, "S-200"));
            Assert.Equal(0, CaptureRepository.Instancia.GetAllCaptures(1).Single(c => c.PrimaryNumber == "S-100").IsVisible);

            TapHeader(options, "MSCU1234567");
            Assert.True(Shows(options, "S-100"));
        }

        [Fact]
        public void SelectingAVisibleCaptureOffersToAddASealToItsContainerButNotToTheInspector()
        {
            OptionsPage options = Ana();
            Capture(options, "MSCU1234567", "S-100");
            Sync(options);
            // Setting SelectedItem acts as a selection of the row. The question is answered yes,
            // and CapturaPage opens with the container filled in and locked.
            Field<ListView>(options, "lvCapturas").SelectedItem = Groups(options)["MSCU1234567"].Single();
            Assert.Equal("Agregar Sello: ¿Desea agregar sellos a esta captura?", Alert());
            var captura = Top<CapturaPage>();
            Assert.Equal("MSCU1234567", Field<Entry>(captura, "txtContenedor").Text);
            Assert.False(Field<Entry>(captura, "txtContenedor").IsEnabled);

            // Login starts the app again on a new phone, so Ana's capture is gone. For Luis, the
            // inspector named in the test, selecting his row brings no alert and no other page.
            OptionsPage inspector = Login("luis@sealcheck.test", "luis123");
            Capture(inspector, "TGHU7654321", "S-200");
            Sync(inspector);
            Field<ListView>(inspector, "lvCapturas").SelectedItem = Groups(inspector)["TGHU7654321"].Single();
            Assert.Null(HeadlessPlatform.NextAlert(2));
            Assert.Same(inspector, HeadlessPlatform.CurrentPage);
        }

        [Fact]
        public void ADoubleTapOnASealPhotoOrTheUsersPhotoOpensViewFotoAndItsBackButtonClosesIt()
        {
            OptionsPage options = Ana();
            Capture(options, "MSCU1234567", "S-100");
            Sync(options);
            string foto = Groups(options)["MSCU1234567"].Single().FotoSello;
            // Finds the image whose file source is the capture's photo path and touches it.
            HeadlessPlatform.Touch(HeadlessPlatform.Elements(options).OfType<Image>().Single(image => (image.Source as FileImageSource)?.File == foto));
            var viewFoto = Top<ViewFoto>();
            Assert.Equal(foto, ((FileImageSource)Field<Image>(viewFoto, "newImage").Source).File);
            Tap(viewFoto, "btnRegresar");
            Assert.Same(options, Top<OptionsPage>());

            Tap(options, "imgUser");
            viewFoto = Top<ViewFoto>();
            Assert.Equal(Server.Replace("/api/", "/fotos/") + "ana.png", ((UriImageSource)Field<Image>(viewFoto, "newImage").Source).Uri.ToString());
        }

        [Fact]
        public void ExitAsksFirstThenClosesTheModalPagesBackToLoginPage()
        {
            OptionsPage options = Ana();
            Tap(options, "btnSalir");
            // Answering no keeps OptionsPage on top.
            Assert.Equal("Confirmar: ¿Desea salir de la aplicación?", Alert(false));
            Assert.Same(options, HeadlessPlatform.CurrentPage);

            Tap(options, "btnSalir");
            Alert();
            Top<LoginPage>();
            // Answering yes closes every modal page and leaves LoginPage with an empty modal
            // stack.
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
        }
    }
}
