/*
 * Builds the options page in code: a header with the user's picture, name, role and an exit image,
 * a strip of three framed image buttons, and a grouped capture list. InitializeComponent creates
 * every field and wires their handlers, and the constructor then adjusts those fields and fills
 * the labels from LogIn.
 */
using System;
using appSealCheck.Models;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using appSealCheck.Views;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace appSealCheck.Views
{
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
            // Must run first, because every field stays null until InitializeComponent assigns it.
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
            var tapImage = new TapGestureRecognizer() { NumberOfTapsRequired = 2 };
            imgUser.GestureRecognizers.Add(tapImage);
            lblNombreUser.HeightRequest = 25;

            btnCapturar.HeightRequest = 50; btnCapturar.WidthRequest = 50;
            btnVerificar.HeightRequest = 50; btnVerificar.WidthRequest = 50;
            btnSincronizar.HeightRequest = 50; btnSincronizar.WidthRequest = 50;
            // This is the last assignment, so the header shows ic_logoficha.png rather than
            // ic_User2.png.
            imgUser.Source = "ic_logoficha.png";
        }

        private static Color GetColor(string key)
        {
            // The cast assumes the resource exists and holds a Color.
            return (Color)Application.Current.Resources[key];
        }

        private Frame CreateButtonFrame(ImageButton button)
        {
            var frame = new Frame { Padding = new Thickness(0, 0, 0, 0), HasShadow = false, Content = button };
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, GetColor("colorTituloL"), GetColor("colorTextoD"));
            return frame;
        }

        /// <summary>
        /// Grid rows: header in row 0 and buttons in row 1 at 80 each, and the list sized by its
        /// content in row 2.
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
                GroupHeaderTemplate = CrearTemplateGrupo(),
                ItemTemplate = CreateRegistroTemplate()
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
    }
}
