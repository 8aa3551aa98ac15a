using System;
using appSealCheck.Data;
using appSealCheck.Models;
using appSealCheck.Utils;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using appSealCheck.Data.Sqlite;
using appSealCheck.Views;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace appSealCheck.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsPage : ContentPage
    {
        private Image imgUser;
        private Label lblNombreUser;
        private Label lblNombreRol;
        private Image btnSalir;
        private StackLayout st_botones;
        private ImageButton btnCapturar;
        private ImageButton btnVerificar;
        private ImageButton btnSincronizar;
        private ListView lvCapturas;

        public OptionsPage()
        {
            InitializeComponent();
            imgUser.HeightRequest = 55; imgUser.WidthRequest = 55;
         
            lblNombreUser.Text = LogIn.username;
            lblNombreRol.Text = LogIn.rol_name;
            imgUser.Source = "ic_User2.png";
            st_botones.Orientation = StackOrientation.Horizontal;
            
            imgUser.WidthRequest=55;  imgUser.Margin = new Thickness(0); imgUser.BackgroundColor = Color.Transparent; 
            imgUser.HeightRequest=55;
            imgUser.VerticalOptions = LayoutOptions.Center;
            btnSalir.WidthRequest = 55;  btnSalir.HeightRequest = 55;
            // This recognizer has no Tapped handler. The double-tap handler is the one attached in
            // InitializeComponent.
            var tapImage = new TapGestureRecognizer() { NumberOfTapsRequired = 2 };
            imgUser.GestureRecognizers.Add(tapImage);
            lblNombreUser.HeightRequest = 25;

            btnCapturar.HeightRequest = 50; btnCapturar.WidthRequest = 50;
            btnVerificar.HeightRequest = 50; btnVerificar.WidthRequest = 50;
            btnSincronizar.HeightRequest = 50; btnSincronizar.WidthRequest = 50;
            // This replaces the "ic_User2.png" source set above, so the logo is what gets
            // displayed.
            imgUser.Source = "ic_logoficha.png";

            // The discard starts loadConfig without awaiting it, so its alerts can appear after
            // the page is built and any exception in it goes unobserved.
            _ = loadConfig();

        }

        private static Color GetColor(string key)
        {
            // This throws if the key is missing from the application resources, or if the value is
            // not a Color.
            return (Color)Application.Current.Resources[key];
        }

        private Frame CreateButtonFrame(ImageButton button)
        {
            // The frame takes the theme colors so the area around the image button matches the
            // button strip in light and dark modes.
            var frame = new Frame { Padding = new Thickness(0, 0, 0, 0), HasShadow = false, Content = button };
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, GetColor("colorTituloL"), GetColor("colorTextoD"));
            return frame;
        }

        /// <summary>
        /// This builds the layout in code. The field order matters, because the constructor uses
        /// these controls right after this call.
        /// </summary>
        private void InitializeComponent()
        {
            bool isAndroid = Device.RuntimePlatform == Device.Android;

            // Encabezado: imagen de perfil, nombre, rol y botón de salida
            imgUser = new Image { Margin = new Thickness(0), HeightRequest = 55, WidthRequest = 55 };
            imgUser.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            var tapUser = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            tapUser.Tapped += TapGestureRecognizer_Tapped;
            imgUser.GestureRecognizers.Add(tapUser);

            var frameUser = new Frame
            {
                CornerRadius = 50,
                HeightRequest = 55,
                WidthRequest = 55,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0),
                Content = imgUser
            };
            frameUser.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            lblNombreUser = new Label
            {
                Text = "",
                FontSize = isAndroid ? 18 : 14,
                FontFamily = "Montserrat_SemiBold",
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 250,
                HeightRequest = 25,
                Padding = new Thickness(4, 5, 0, 0)
            };
            lblNombreUser.SetAppThemeColor(Label.TextColorProperty, GetColor("colorTituloL"), GetColor("colorTituloD"));
            lblNombreUser.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            lblNombreUser.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);

            lblNombreRol = new Label
            {
                Text = "",
                FontSize = isAndroid ? 12 : 10,
                FontFamily = "Montserrat_Medium",
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 150,
                HeightRequest = 15,
                Padding = new Thickness(4, 0, 0, 2)
            };
            lblNombreRol.SetAppThemeColor(Label.TextColorProperty, GetColor("colorTituloL"), GetColor("colorFondoD"));

            var stNombres = new StackLayout { Orientation = StackOrientation.Vertical };
            stNombres.Children.Add(lblNombreUser);
            stNombres.Children.Add(lblNombreRol);

            btnSalir = new Image { Margin = new Thickness(0), HeightRequest = 55, WidthRequest = 55 };
            btnSalir.SetOnAppTheme<ImageSource>(Image.SourceProperty, "ic_salir.png", "ic_salirD.png");
            btnSalir.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            btnSalir.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);
            var tapSalir = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapSalir.Tapped += btnSalir_Clicked;
            btnSalir.GestureRecognizers.Add(tapSalir);

            var stUsuario = new StackLayout { Orientation = StackOrientation.Horizontal };
            stUsuario.Children.Add(frameUser);
            stUsuario.Children.Add(stNombres);
            stUsuario.Children.Add(btnSalir);

            var frameInterno = new Frame
            {
                HasShadow = false,
                Padding = isAndroid ? new Thickness(2) : new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Content = stUsuario
            };
            frameInterno.SetAppThemeColor(Frame.BorderColorProperty, Color.White, Color.Black);
            frameInterno.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);
            frameInterno.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var frameEncabezado = new Frame
            {
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                HasShadow = false,
                Content = frameInterno
            };
            frameEncabezado.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var stEncabezado = new StackLayout { Padding = new Thickness(10) };
            stEncabezado.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);
            stEncabezado.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            stEncabezado.Children.Add(frameEncabezado);
            Grid.SetRow(stEncabezado, 0);

            // Botones de captura, verificación y sincronización
            btnCapturar = new ImageButton { Source = "ic_scan2", HeightRequest = 50, WidthRequest = 50 };
            btnCapturar.Clicked += btnCapturar_Clicked;
            btnVerificar = new ImageButton { Source = "ic_Aceptar_1", HeightRequest = 50, WidthRequest = 50 };
            btnVerificar.Clicked += btnVerificar_Clicked;
            btnSincronizar = new ImageButton { Source = "ic_history2", HeightRequest = 50, WidthRequest = 50 };
            btnSincronizar.Clicked += btnSincronizar_Clicked;

            var stBotonesInterno = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand };
            stBotonesInterno.Children.Add(CreateButtonFrame(btnCapturar));
            stBotonesInterno.Children.Add(new Image { WidthRequest = 35 });
            stBotonesInterno.Children.Add(CreateButtonFrame(btnVerificar));
            stBotonesInterno.Children.Add(new Image { WidthRequest = 35 });
            stBotonesInterno.Children.Add(CreateButtonFrame(btnSincronizar));

            var frameBotonesInterno = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                CornerRadius = isAndroid ? 15 : 0,
                Content = stBotonesInterno
            };
            frameBotonesInterno.SetAppThemeColor(VisualElement.BackgroundColorProperty, GetColor("colorTituloL"), GetColor("colorTextoD"));

            var frameBotones = new Frame
            {
                HeightRequest = 70,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                CornerRadius = 15,
                Content = frameBotonesInterno
            };
            frameBotones.SetAppThemeColor(VisualElement.BackgroundColorProperty, GetColor("colorTituloL"), GetColor("colorTextoD"));

            st_botones = new StackLayout { Padding = new Thickness(20) };
            st_botones.Children.Add(frameBotones);
            Grid.SetRow(st_botones, 1);

            // Lista de capturas agrupadas
            lvCapturas = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("Key"),
                GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate),
                ItemTemplate = new DataTemplate(LoadItemTemplate)
            };
            lvCapturas.SetBinding(ListView.ItemsSourceProperty, "grupoCapturas");
            lvCapturas.ItemSelected += ListView_ItemSelected;
            lvCapturas.ItemTapped += ListView_ItemTapped;
            lvCapturas.SetAppThemeColor(ListView.SeparatorColorProperty, GetColor("colorTituloL"), GetColor("colorTituloD"));
            lvCapturas.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            lvCapturas.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);

            var frameLista = new Frame
            {
                HasShadow = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = lvCapturas
            };
            if (isAndroid)
                frameLista.CornerRadius = 7;
            frameLista.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var stLista = new StackLayout();
            stLista.Children.Add(frameLista);
            Grid.SetRow(stLista, 2);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                Padding = Device.Idiom == TargetIdiom.Tablet ? new Thickness(100, 10, 100, 10) : new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 80 },
                    new RowDefinition { Height = 80 },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid.Children.Add(stEncabezado);
            grid.Children.Add(st_botones);
            grid.Children.Add(stLista);

            var root = new StackLayout { Padding = new Thickness(0) };
            root.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            root.Children.Add(grid);

            Content = root;
        }

        private async Task<bool> loadConfig()
        {

            string htmlHeader = "<head>" +
                  "<meta content='text/html; charset=utf-8' http-equiv='Content-Type'></meta>" +
                  "<style type=text/css>body{ font-family: 'Verdana' }" +
                  "header{background-color: #004F9F;heigth:70;border-radius: 15px 15px 0px 0px;}" +
                  "th{ background-color:#004F9F; color:white;}body { background-color: #EAEAEA; font-family: Verdana}" +
                  "div.content { font-size:13px;}</style>" +
                  "</head>" +
                  " <header class='text-center'>" +
                  " <td><center><img src='logo_sicaficha_lf.png'></center></td></header> " +
                  "<body><div class='content'>";

            // A null collection shows the "no captures" alert. An empty but non-null collection
            // shows no alert at all.
            if (ServiceWS.grupoCapturas != null)
            {
                // ToList takes a snapshot, so changes to the shared collection during the awaited
                // alerts do not break the loop.
                foreach (var g in ServiceWS.grupoCapturas.ToList())
                {
                    AddPackageHtmlPdf pkg = new AddPackageHtmlPdf();
                    // An HTML table is built for each group, but only the group key is shown; one
                    // alert is awaited per group, in order.
                    string htmlBody = htmlHeader + "<table><tr>" +
                        "<th>ID FICHA</th>" +
                        "<th>ID MARBETE</th>" +
                        "<th>CANDADO</th>" +
                        "<th>FECHA REALIZA</th>" +
                        "<th>FECHA FINAL</th></tr>";
                    foreach (var sg in g.Capturas.ToList())
                    {
                        
                        // Field values are concatenated into the HTML without encoding.
                        htmlBody = htmlBody + "<tr>"+
                        "<th>"+ sg.ICapturaUID + "</th>"+
                        "<th>"+ sg.FMarbete + "</th>" +
                        "<th>" + sg.FIdTipoSello+ "</th>" +
                        "<th>" + sg.FechaCapturaTemp + "</th>" +
                        "<th>" + sg.FechaCaptura + "</th>"+
                        "</tr>";

                    }//endforeach
                    htmlBody = htmlBody + "</table>";
                    await Application.Current.MainPage.DisplayAlert("Sealcheck", g.Key, "Ok");
                }//end foreach
            }//end if
            else
            {
                await Application.Current.MainPage.DisplayAlert("Sealcheck", "No hay capturas para mostrar.", "Ok");
            }
           return false;
        }

        /// <summary>
        /// evento doble clic en la imagen de perfil
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// evento clic en botón
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSalir_Clicked(object sender, EventArgs e)
        {
            // With no username the exit tap does nothing, so a second tap after logout cannot
            // re-run the deletion.
            if (!string.IsNullOrEmpty(LogIn.username))
            {
                ServiceDB serviceDB = new ServiceDB();
                ServiceWS serviceWS = new ServiceWS();
                string message = "";
                if (await DisplayAlert("Eliminar sesión", "Si eliminas la sesión, no podrás acceder a los datos que han sido obtenidos y estos se perderán.\n ¿Está seguro de eliminar la sesión?", "Sí", "No"))
                {
                    // App.DBTYPE 0 selects the local ServiceDB path. Any other value goes through
                    // ServiceWS.
                    if (App.DBTYPE.Equals(0))
                    {
                        message = serviceDB.eliminarSesion(LogIn.username);
                    }
                        
                    else
                    {
                        message = await serviceWS.eliminarSesion(LogIn.username);
                        // The message returned by the web service is overwritten, so the user
                        // always sees this fixed text whatever the server answered.
                        message = "Sesión eliminada.";
                    }
                        
                    await DisplayAlert("Eliminar sesión", message, "Ok");

                    // Session state is cleared only after the user confirms. If the user cancels,
                    // the static LogIn fields and lists keep their values.
                    LogIn.islogged = false;
                    LogIn.username = "";

                    // Both lists are cleared in place rather than replaced, so anything holding a
                    // reference to them sees them empty.
                    LogIn.grupoCapturas.Clear();
                    LogIn.MenuItems.Clear();

                    // This assumes MainPage is a MasterDetailPage whose Detail is a
                    // NavigationPage. Any other shape throws InvalidCastException.
                    var Page = ((MasterDetailPage)App.Current.MainPage);
                    var navigationpage = (NavigationPage)(Page).Detail;
                    await navigationpage.Navigation.PushAsync(new LogIn());
                }
            }

        }

        /// <summary>
        /// Captura la ficha
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnCapturar_Clicked(object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new Views.PageCaptureTicket());
        }

        /// <summary>
        /// Verifica la autenticidad y estatus del sello
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnVerificar_Clicked(object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new Views.CheckSealPage());
        }

        /// <summary>
        /// Sincronizar catálogos y sellos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSincronizar_Clicked(object sender, EventArgs e)
        {
            // Sync is offered only when LogIn.internetAccess is set. Otherwise the user gets an
            // error alert and nothing is loaded.
            if (LogIn.internetAccess)
            {
                if (await DisplayAlert("SICA Lite", "Estas seguro de sincronizar tus catálogos con el servidor ?", "Ok", "Cancelar"))
                {

                    // The sync runs on a thread-pool thread, and the discard means this await
                    // finishes as soon as the sync task is started, not when it ends. So the click
                    // handler returns while the loading dialog and result alerts are still
                    // pending.
                    await Task.Run(() => _ = this.detailSyncCatalogs());

                }
            }
            else
            {
                await DisplayAlert("SICA Lite", "Sincronizacion incorrecta. \nSe requiere Internet.", "Ok");
            }
        }

        private async Task<int> detailSyncCatalogs()
        {

            bool resultado = false;

            // The loading dialog is disposed when the using block ends, even if a load call
            // throws. The explicit Hide before that hides a second Loading instance, not the one
            // this block created.
            using (UserDialogs.Instance.Loading(UIConstants.MessageSync, null, null, true, MaskType.Black))
            {
                if (App.DBTYPE == 0)
                {
                    ServiceDB serviceDB = new ServiceDB();

                    resultado = serviceDB.loadCatalogos(LogIn.username);

                    // Seals are loaded only after the catalogs load successfully. The result of
                    // loading seals is not checked, so the success alert depends only on the
                    // catalogs.
                    if (resultado)
                        serviceDB.loadSellos(LogIn.username);
                }
                else
                {

                    ServiceWS serviceWS = new ServiceWS();

                    resultado = await serviceWS.loadCatalogos(LogIn.username);
                    if (resultado)
                        await serviceWS.loadSellos(LogIn.username);
                }

                UserDialogs.Instance.Loading().Hide();
            }


            if (resultado)
            {

                await DisplayAlert("SICA Lite", "Los seguientes catalogos han sido sincronizados con éxito:\n" + "Catálogo de Sellos\n" +
                                          "Catálogo de Vigia\n" + "Catálogo de Sucursales\n" +
                                          "Catálogo de Cliente\n" + "Catálogo de Ubicación de sellos\n" +
                                          "Catálogo de Motivos de Inspección\n" + "Catálogo de Tipo unidad\n" +
                                          "Catálogo de Color Unidad\n" + "Catálogos de placa de Seguimiento \n" +
                                          "Catálogo de Tipo de Fizcalización\n" + "Catálogo de Inspecciones\n", "Ok");

            }
            else
            {
                await DisplayAlert("Error", "Error al sincronizar catalogos", "Ok");
            }

            // The return value is always 1 and does not reflect success; callers must use the
            // alerts to learn the outcome.
            return 1;

        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}
