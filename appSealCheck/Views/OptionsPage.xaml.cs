/*
 * Shows the signed-in user's captures grouped by container number and uploads the ones not yet
 * sent to the server. The constructor loads the captures from CaptureRepository, sets each one's
 * sent-state icon for the current light or dark theme, binds the grouped list, and starts a sync
 * right away. SincronizarConServidor first checks the server through VerificaConexionServer. It
 * then posts each offline capture as a multipart form, marks the successful ones as sent, and
 * reloads and regroups the list. The Capturas list is shared by the sync, the show/hide button and
 * the selection handler, and each of them replaces or reads it.
 */
using appSealCheck.Class;
using appSealCheck.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;
using Acr.UserDialogs;

namespace appSealCheck.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsPage : ContentPage
    {
        /// <summary>
        /// Set by the constructor and read by the sync, navigation and selection handlers, which
        /// use its Id and IdRol.
        /// </summary>
        public User actualUser;
        public int idUser;
        public string nameUser;
        public string fotoUser;
        public string rolUser;
        public string NroContenedor;
        /// <summary>
        /// Container number from the previous HideOrShowCaptura call, so that a second call for the
        /// same container toggles it.
        /// </summary>
        private string _oldKey;

        //INICIA--Lista de Capturas
        public IList<Capture> Capturas { get; set; }

        //INICIA--Lista de Capturas offline
        public IList<Capture> SyncCapturas { get; set; }

        //INICIA--Agrupamiento de Capturas
        public ILookup<string, Capture> grupoCapturas { get; set; }

        //INICIA--Constructor
        public OptionsPage(User user) : this()
        {
            // The list must be loaded before the icon loops below, because they write IconoEnviado
            // into these same objects.
            Capturas = CaptureRepository.Instancia.GetAllCaptures(user.Id);

            // The icon name depends on the theme and on FlagEnviado. A value of 1 gets the "Ok"
            // icon and any other value the "Off" icon; dark mode adds a trailing D.
            if (Xamarin.Forms.Application.Current.RequestedTheme == Xamarin.Forms.OSAppTheme.Dark)
            {
                //MODO OSCURO
                for (int item = 0; item < Capturas.Count; item++)
                {
                    if (Capturas[item].FlagEnviado == 1)
                    {
                        Capturas[item].IconoEnviado = "ic_LoadOkD";
                    }
                    else //nunca se ha sincronizado
                    {
                        Capturas[item].IconoEnviado = "ic_LoadOffD";
                    }
                }
            }
            else
            {
                //MODO CLARO
                for (int item = 0; item < Capturas.Count; item++)
                {
                    if (Capturas[item].FlagEnviado == 1)
                    {
                        Capturas[item].IconoEnviado = "ic_LoadOk";
                    }
                    else //nunca se ha sincronizado
                    {
                        Capturas[item].IconoEnviado = "ic_LoadOff";
                    }
                }
            }

            //ordenar por Nro de Contenedor
            grupoCapturas = Capturas.ToLookup(x => x.ContainerNumber.ToString());
            // ILookup is a sequence of groupings keyed by container number, which the grouped
            // ListView shows as headers. Groups follow the order in which each container first
            // appears in Capturas; they are not sorted.
            lvCapturas.ItemsSource = grupoCapturas;
            // Grouping is switched on only here, and later reassignments of ItemsSource rely on
            // it.
            lvCapturas.IsGroupingEnabled = true;

            actualUser = user;
            nameUser = actualUser.Username.ToString();
            fotoUser = actualUser.Foto.ToString();
            rolUser = actualUser.NombreRol.ToString();

            //User Image
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("PathPhotoUsers"))
            {
                // The stored prefix is joined directly to the file name, so it must already end
                // with a path separator or URL slash.
                imgUser.Source = Xamarin.Forms.Application.Current.Properties["PathPhotoUsers"].ToString() + user.Foto;
            }
            lblNombreUser.Text = actualUser.Username.ToString();
            // The role label carries a fixed history tag after the role name.
            lblNombreRol.Text = actualUser.NombreRol.ToString() + " [HISTORIAL v.2.0.0]";
            this.BindingContext = this;

            // This async void call is not awaited, so the sync's dialogs and uploads continue
            // after the constructor has returned.
            SincronizarConServidor();
        }
        //TERMINA--Constructor

        //INICIA--Evento Mostrar la vista
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing keeps one handler attached for
            // each time the page is visible.
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
        }
        //TERMINA--Evento Mostrar la vista

        //INICIA--Evento Vista dejar de ser visible
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the handler added in OnAppearing, so the display service holds no handler
            // for this page while it is hidden.
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
        }
        //TERMINA--Evento Vista dejar de ser visible

        //INICIA--MAIN DISPLAY DIMENSIONS
        void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            // Reads the new height and orientation into locals only; nothing on the page changes
            // in response.
            var displayHeight = e.DisplayInfo.Height;
            var orientation = e.DisplayInfo.Orientation;
        }
        //TERMINA--MAIN DISPLAY DIMENSIONS

        //INICIA--CONVIERTE IMAGEN EN STREAM
        private Stream ImageToStream(string filePath)
        {
            // Reads the whole file into memory, so each call returns a fresh stream positioned at
            // the start.
            return new MemoryStream(File.ReadAllBytes(filePath));
        }
        //TERMINA--CONVIERTE IMAGEN EN STREAM

        //INICIA--BOTON ENVIAR CAPTURAS AL SERVIDOR
        private void btnSincronizar_Clicked(object sender, EventArgs e)
        {
            SincronizarConServidor();
        }

        /// <summary>
        /// Asks CaptureManager up to four times (Contador goes 1, 2, 3, 4 before the loop ends) and
        /// returns true on the first "OK" reply. There is no wait between attempts.
        /// </summary>
        private async Task<bool> VerificaConexionServer()
        {
            int Contador = 0;
            CaptureManager manager = new CaptureManager();
            // A false result means all four replies were something other than "OK".
            while (Contador <= 3)
            {
                Contador++;
                string resultado = await manager.VerificaConexionServer();
                if (resultado == "OK")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shared by the constructor and the sync button. It needs both OS-reported internet access
        /// and a server reply of "OK". Otherwise it only shows the "Sin conexión" alert and uploads
        /// nothing.
        /// </summary>
        private async void SincronizarConServidor()
        {
            string respuesta = ""; //Result OK or reject?
            int contador = 0;
            int contOK = 0;    //Contador Sincronizacion Correcta
            int contErr = 0;   //Contador Sincronizacion con Errores
            bool Conectado = false;

            // The progress dialog moves 0, 50, 100 with 500 ms pauses, so it stays up about 1.5
            // seconds plus the time the server checks take.
            IProgressDialog dialog = UserDialogs.Instance.Progress(title: "Conectando...");
            await Task.Delay(500);
            dialog.PercentComplete = 50;
            Conectado = await VerificaConexionServer();
            await Task.Delay(500);
            dialog.PercentComplete = 100;
            await Task.Delay(500);
            dialog.Dispose();

            // The non-short-circuit & makes no difference here, because Conectado has already been
            // computed above.
            if ((Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet) & Conectado) 
            {
                UserDialogs.Instance.ShowLoading("Sincronizando...");
                // Only captures the repository reports as offline are uploaded. Each one that gets
                // an "OK" reply is updated below, so it should not be returned here on the next
                // sync.
                SyncCapturas = CaptureRepository.Instancia.GetCapturesOffline(actualUser.Id);

                //RECOGER TODAS LAS CAPTURAS QUE NO SE HAN SUBIDO AL SERVIDOR
                foreach (Capture objCapture in SyncCapturas)
                {
                    MediaFile fotoSello = null;
                    MediaFile foto1 = null;
                    MediaFile foto2 = null;
                    MediaFile foto3 = null;
                    contador++;

                    try
                    {
                        // MediaFile opens its stream through ImageToStream when GetStream is
                        // called below. A missing seal photo file therefore throws inside this try
                        // block and is counted as an error.
                        fotoSello = new MediaFile(objCapture.FotoSello, () => { return ImageToStream(objCapture.FotoSello); });
                        if (objCapture.Foto1 != null)
                        {
                            foto1 = new MediaFile(objCapture.Foto1, () => { return ImageToStream(objCapture.Foto1); });
                        }
                        if (objCapture.Foto2 != null)
                        {
                            foto2 = new MediaFile(objCapture.Foto2, () => { return ImageToStream(objCapture.Foto2); });
                        }
                        if (objCapture.Foto3 != null)
                        {
                            foto3 = new MediaFile(objCapture.Foto3, () => { return ImageToStream(objCapture.Foto3); });
                        }

                        // Each field is sent under a short form name, the date as "yyyy-MM-dd
                        // HH:mm:ss" and "op" fixed to "1". The seal image is always attached, with
                        // its part name and file name wrapped in quotes by hand.
                        var content = new MultipartFormDataContent
                        {
                            // Send form text values here
                            {new StringContent("1"), "op"},
                            {new StringContent(objCapture.IdUser.ToString()), "i"},
                            {new StringContent(objCapture.ContainerNumber.ToString()), "j"},
                            {new StringContent(objCapture.PrimaryNumber.ToString()), "p"},
                            {new StringContent("N/A"), "t"},
                            {new StringContent(objCapture.DescLocation.ToString()), "a"},
                            {new StringContent(objCapture.Fecha.ToString("yyyy-MM-dd HH:mm:ss")), "d"},
                            {new StringContent(objCapture.Remarks.ToString()), "u"},
                            {new StringContent(objCapture.Location.ToString()), "l"},
                            {new StreamContent(fotoSello.GetStream()),"\"scanimage\"","\"" + fotoSello.Path + "\"" }
                        };

                        // The supervisor field is sent only for a positive id, so zero or a
                        // negative value leaves it out.
                        if (objCapture.IdSupervisor > 0)
                        {
                            content.Add(new StringContent(objCapture.IdSupervisor.ToString()), "ic");
                        }

                        // The replaced number, and the extra photos below, are added only when
                        // present. A capture without them posts just the base fields and the seal
                        // image.
                        if (objCapture.ReplacedPrimaryNumber != null)
                        {
                            content.Add(new StringContent(objCapture.ReplacedPrimaryNumber.ToString()), "r");
                        }

                        if (foto1 != null)
                        {
                            content.Add(new StreamContent(foto1.GetStream()),"\"foto1\"", "\"" + foto1.Path + "\"");
                        }
                        if (foto2 != null)
                        {
                            content.Add(new StreamContent(foto2.GetStream()), "\"foto2\"", "\"" + foto2.Path + "\"");
                        }
                        if (foto3 != null)
                        {
                            content.Add(new StreamContent(foto3.GetStream()), "\"foto3\"", "\"" + foto3.Path + "\"");
                        }

                        //Create an object for using the post method
                        var client = new HttpClient(); 

                        //Establece la Ruta donde se Postea las fotos y los textos
                        string endPoint = CaptureManager.UrlServer + "CaptureAPI.php";
                        // Disposing the content also disposes the StreamContent parts and so the
                        // photo streams. A new HttpClient is created and disposed for each
                        // capture.
                        using (client)
                        using (content)
                        {
                            var httpResponse = await client.PostAsync(endPoint, content);

                            //Obtiene la Respuesta del Servidor
                            using (httpResponse)
                                respuesta = await httpResponse.Content.ReadAsStringAsync();
                        }
                    }
                    catch (Exception x)
                    {
                        // An exception replaces respuesta with this message. It can never equal
                        // "OK", so the capture counts as an error and stays unsent.
                        respuesta = "Problema de comunicación con el servidor [" + x.Message.ToString() + "]. Intente sincronizar luego!";
                    }

                    // Only a reply body of exactly "OK" marks the capture as sent. Any other
                    // reply, or an exception, leaves FlagEnviado unchanged, so the next sync picks
                    // that capture up again; either counts among the captures "con Novedades".
                    if (respuesta == "OK")
                    {
                        objCapture.FlagEnviado = 1;
                        objCapture.FechaEnvio = DateTime.Now;
                        CaptureRepository.Instancia.UpdateCaptureObj(objCapture);
                        contOK++;
                    }
                    else
                    {
                        contErr++;
                    }
                }

                //Actualiza el Estado de Sincronizacion después del Proceso
                Capturas = CaptureRepository.Instancia.GetAllCaptures(actualUser.Id);

                // Same theme-based icon assignment as in the constructor, run on the freshly
                // reloaded list so newly sent captures show the "Ok" icon.
                if (Xamarin.Forms.Application.Current.RequestedTheme == Xamarin.Forms.OSAppTheme.Dark)
                {
                    //MODO OSCURO
                    for (int item = 0; item < Capturas.Count; item++)
                    {
                        if (Capturas[item].FlagEnviado == 1)
                        {
                            Capturas[item].IconoEnviado = "ic_LoadOkD";
                        }
                        else //nunca se ha sincronizado
                        {
                            Capturas[item].IconoEnviado = "ic_LoadOffD";
                        }
                    }
                }
                else
                {
                    //MODO CLARO
                    for (int item = 0; item < Capturas.Count; item++)
                    {
                        if (Capturas[item].FlagEnviado == 1)
                        {
                            Capturas[item].IconoEnviado = "ic_LoadOk";
                        }
                        else //nunca se ha sincronizado
                        {
                            Capturas[item].IconoEnviado = "ic_LoadOff";
                        }
                    }
                }
                // The short pause keeps the "Sincronizando..." overlay visible before the list is
                // rebound.
                await Task.Delay(500);
                UserDialogs.Instance.HideLoading();

                //ordenar por Nro de Contenedor
                var grupoCapturas = Capturas.ToLookup(x => x.ContainerNumber.ToString());
                lvCapturas.ItemsSource = grupoCapturas;


                // contador counts offline captures that were attempted. Zero means nothing was
                // pending, and otherwise the alert reports contOK and contErr, which always add up
                // to contador.
                if (contador > 0)
                {
                    await DisplayAlert("Sincronizado!", "[" + contOK.ToString() + "] Registrados en el Servidor. \n" + "[" + contErr.ToString() + "] Registros con Novedades.", "Ok");
                }
                else
                {
                    await DisplayAlert("No hay pendientes", "Todos los registros están sincronizados con el servidor.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sin conexión", "No tiene acceso al internet.  Por favor revise!", "Ok");
            }
        }
        //TERMINA--BOTON ENVIAR CAPTURAS AL SERVIDOR

        private void btnHistorial_Clicked(object sender, EventArgs e)
        {
        }

        //INICIA--BOTON HACIA LA PAGINA DE CAPTURA
        private async void btnCapturar_Clicked(object sender, EventArgs e)
        {
            // An empty container number opens the capture page for a new container, while the
            // selection handler passes an existing one.
            await Application.Current.MainPage.Navigation.PushModalAsync(new CapturaPage(actualUser, ""));
        }
        //TERMINA--BOTON HACIA LA PAGINA DE CAPTURA

        //INICIA--BOTON PARA CERRAR
        private async void btnSalir_Clicked(object sender, EventArgs e)
        {
            bool answer = await this.DisplayAlert("Confirmar", "¿Desea salir de la aplicación?", "Si", "No");
            if (answer == true)
            {
                // The pop count is read once at the start, and each pop is unanimated. For
                // example, with two modals open the loop runs twice and leaves the root page
                // showing.
                if (Application.Current.MainPage.Navigation.ModalStack.Count() > 0)
                {
                    for (int i = Application.Current.MainPage.Navigation.ModalStack.Count(); i > 0; i--)
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync(false);
                    }
                }
            }
        }
        //TERMINA--BOTON PARA CERRAR

        //INICIA--EVENTO SELECT
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Users whose IdRol is 2 get no action on selection; every other role may add seals.
            if (actualUser.IdRol != 2) //Los que no son inspectores tienen permiso de escritura.
            {
                var contenedorSelected = (Capture)e.SelectedItem;
                NroContenedor = contenedorSelected.ContainerNumber;
                // Adding seals is offered only for captures whose IsVisible is 1.
                if (contenedorSelected.IsVisible == 1)
                {
                    var answer = await DisplayAlert("Agregar Sello", "¿Desea agregar sellos a esta captura?", "Si", "No");
                    if (answer)
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new CapturaPage(actualUser, NroContenedor));
                    }
                }
            }
        }
        //TERMINA--EVENTO SELECT

        //INICIA--EVENTO TAPED LISTA VALORES CAPTURADOS
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
        //TERMINA--EVENTO TAPED LISTA VALORES CAPTURADOS

        //INICIA--Ocultar Captura o Mostrar Captura
        private void HideOrShowCaptura(Capture captura)
        {
            // The first call for a container only records it. A second consecutive call for the
            // same container flips IsVisible between 1 and 0 and refreshes the item.
            if (_oldKey == captura.ContainerNumber)
            {
                if (captura.IsVisible == 1)
                {
                    captura.IsVisible = 0;
                }
                else
                {
                    captura.IsVisible = 1;
                }
                UpdateCaptura(captura);
            }
            // Updated on every call, so a call for another container resets the pairing.
            _oldKey = captura.ContainerNumber;
        }
        //TERMINA--Ocultar Captura o Mostrar Captura

        //INICIA--Actualiza la lista para modificar visibilidad de la Captura
        private void UpdateCaptura(Capture captura)
        {
            // Removing and reinserting at the same index keeps the item's position while
            // signalling the list that it changed.
            var index = Capturas.IndexOf(captura);
            Capturas.Remove(captura);
            Capturas.Insert(index, captura);
        }
        //TERMINA--Actualiza la lista para modificar visibilidad de la Captura

        private void btnAddPrecinto_Clicked(object sender, EventArgs e)
        {
        }

        //INICIA--Evento click en el boton Ocultar/Mostrar Captura
        private void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The button's CommandParameter carries the container number of the group whose
                // visibility is toggled.
                string containerNro = ((Button)sender).CommandParameter.ToString();
                bool mostrarCaptura = false;

                // The first capture found for the container decides the toggle. Visible (1) leads
                // to a hide request, anything else to a show request, and no match leaves
                // mostrarCaptura false.
                foreach (var captura in Capturas)
                {
                    if (captura.ContainerNumber == containerNro)
                    {
                        if (captura.IsVisible == 1)
                        {
                            mostrarCaptura = false;
                            break;
                        }
                        else
                        {
                            mostrarCaptura = true;
                            break;
                        }
                    }
                }

                // The repository applies the visibility change and returns the full list, which is
                // regrouped and rebound. IconoEnviado is not reassigned on this path.
                Capturas = CaptureRepository.Instancia.ShowOrHideGetAllCaptures(actualUser.Id, containerNro, mostrarCaptura);
                grupoCapturas = Capturas.ToLookup(x => x.ContainerNumber.ToString());
                lvCapturas.ItemsSource = grupoCapturas;
            }
            catch (Exception x)
            {
            }
        }
        //TERMINA--Evento click en el boton Ocultar/Mostrar Captura

        private async void btnVerificar_Clicked(object sender, EventArgs e)
        {
            bool Conectado = false;

            IProgressDialog dialog = UserDialogs.Instance.Progress(title: "Conectando...");
            await Task.Delay(500);
            dialog.PercentComplete = 50;
            Conectado = await VerificaConexionServer();
            await Task.Delay(500);
            dialog.PercentComplete = 100;
            await Task.Delay(500);
            dialog.Dispose();

            // Uses the same connection test as the sync, so the verification page opens only when
            // both the OS check and the server check succeed.
            if ((Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet) & Conectado)
            {
                // An empty string is passed as the second argument, as with the capture page.
                await Application.Current.MainPage.Navigation.PushModalAsync(new VerificationPage(actualUser, ""));
            }
            else
            {
                await DisplayAlert("Sin conexión", "Verifique su conexión a Internet!", "Ok");
            }            
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var x = (Image)sender;
            // The string form of the tapped image's source is passed to ViewFoto as the photo to
            // show.
            string fotoSello = x.Source.ToString();
            await Application.Current.MainPage.Navigation.PushModalAsync(new ViewFoto(actualUser, fotoSello));
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
        }
    }
}
