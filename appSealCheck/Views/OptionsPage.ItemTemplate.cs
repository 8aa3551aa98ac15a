/*
 * Builds, in code, the DataTemplate for one list row: CreateRegistroTemplate returns a factory
 * that creates a ViewCell holding a four-row grid of icon frames and bound labels, put together by
 * the static helpers below. Each row wraps its pieces in a horizontal stack inside a container
 * whose visibility binds to the item's IsVisible. Colors and icons follow the app theme, switching
 * between light and dark variants. The constructor only stores the nine strings it is given.
 */
using appSealCheck.Models;
using appSealCheck.Services;
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace appSealCheck.Views
{
    public partial class OptionsPage : ContentPage
    {
        /// <summary>
        /// Each field starts as an empty string, but the constructor overwrites all nine with its
        /// arguments, so passing null leaves that field null.
        /// </summary>
        string LocationInvolved = "";
        string RampNumber = "";
        string Buque = "";
        string Lincense = "";
        string ContainerNumber = "";
        string PrimaryNumber = "";
        string SecondaryNumber = "";
        string MensajeGuid = "";
        string FechaReportable = "";

        public OptionsPage(string LocationInvolved,
                                string RampNumber,
                                string Buque,
                                string Lincense,
                                string ContainerNumber,
                                string PrimaryNumber,
                                string SecondaryNumber,
                                string MensajeGuid,
                                string FechaReportable)
        {
            InitializeComponent();
            this.RampNumber = RampNumber;
            this.Buque = Buque;
            this.Lincense = Lincense;
            this.LocationInvolved = LocationInvolved;
            this.ContainerNumber = ContainerNumber;
            this.PrimaryNumber = PrimaryNumber;
            this.SecondaryNumber = SecondaryNumber;
            this.MensajeGuid = MensajeGuid;
            this.FechaReportable = FechaReportable;
        }

        /// <summary>
        /// The lambda runs once for each cell the list creates, so every item gets its own
        /// controls. The bindings resolve against that item's BindingContext, using
        /// ContainerNumber, IconoEnviado, PrimaryNumber, FotoSello, DescLocation, Fecha and
        /// IsVisible.
        /// </summary>
        DataTemplate CreateRegistroTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // A separate NameScope on each cell lets the same names, such as "lblCodigo", be
                // registered in every cell without colliding.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                var grid = new Grid
                {
                    Padding = new Thickness(1),
                    RowSpacing = 0
                };
                // There are four Auto-height rows, one for each CreateTemplateRow call below, and
                // a single column.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                var lblContenedor = CreateTemplateLabel("ContainerNumber", 20);
                var imgEstatus = new Image { Aspect = Aspect.AspectFill, Margin = new Thickness(0) };
                // The status image takes its source from the item's IconoEnviado, unlike the fixed
                // theme icons in the left-hand frames.
                imgEstatus.SetBinding(Image.SourceProperty, "IconoEnviado");
                grid.Children.Add(CreateTemplateRow(0,
                    CreateIconFrame(Color.White, Color.Black, 35, CreateIconImage("ic_contenedor.png", "ic_contenedorD.png")),
                    lblContenedor,
                    CreateIconFrame(Color.White, Color.Black, 35, imgEstatus)));

                var lblCodigo = CreateTemplateLabel("PrimaryNumber", 20);
                var imgSello = new Image { Aspect = Aspect.AspectFill, Margin = new Thickness(0) };
                imgSello.SetBinding(Image.SourceProperty, "FotoSello");
                // Two taps are needed to fire the handler, and the recognizer is attached to this
                // cell's seal image, so the sender is the image whose BindingContext is the tapped
                // item.
                var tapSello = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
                tapSello.Tapped += TapGestureRecognizer_Tapped;
                imgSello.GestureRecognizers.Add(tapSello);
                grid.Children.Add(CreateTemplateRow(1,
                    CreateIconFrame(Color.White, Color.Black, 35, CreateIconImage("ic_barcode.png", "ic_barcodeD.png")),
                    lblCodigo,
                    CreateIconFrame(Color.White, Color.Black, 35, imgSello)));

                // The location label is 50 high where the others are 20, and its icon frame is 30
                // high with inverted colors (black in the light theme, white in the dark).
                var lblUbicaion = CreateTemplateLabel("DescLocation", 50);
                grid.Children.Add(CreateTemplateRow(2,
                    CreateIconFrame(Color.Black, Color.White, 30, CreateIconImage("ic_Map.png", "ic_map_D.png")),
                    lblUbicaion));

                var lblFechaCaptura = CreateTemplateLabel("Fecha", 20);
                grid.Children.Add(CreateTemplateRow(3,
                    CreateIconFrame(Color.White, Color.Black, 35, CreateIconImage("ic_history.png", "ic_historyD.png")),
                    lblFechaCaptura));

                // Only these five elements are named; the icon images and frames are not
                // registered.
                RegisterTemplateName(nameScope, "lblContenedor", lblContenedor);
                RegisterTemplateName(nameScope, "imgEstatus", imgEstatus);
                RegisterTemplateName(nameScope, "lblCodigo", lblCodigo);
                RegisterTemplateName(nameScope, "lblUbicaion", lblUbicaion);
                RegisterTemplateName(nameScope, "lblFechaCaptura", lblFechaCaptura);

                cell.View = grid;
                return cell;
            });
        }

        static void RegisterTemplateName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // An existing StyleId is kept; only a null one is replaced with the registered name.
            if (element.StyleId == null)
                element.StyleId = name;
        }

        /// <summary>
        /// The children are laid out left to right in argument order: rows 0 and 1 pass three views
        /// (icon, label, status or seal image), rows 2 and 3 pass two.
        /// </summary>
        static StackLayout CreateTemplateRow(int row, params View[] children)
        {
            var content = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var child in children)
                content.Children.Add(child);

            var container = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            // Binding IsVisible here hides or shows the whole row according to the item's own
            // IsVisible value.
            container.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            container.Children.Add(content);
            Grid.SetRow(container, row);
            return container;
        }

        /// <summary>
        /// The width is always 35 whatever the height, and the margin is 7 on the left, top and
        /// bottom with none on the right. For example, the map row gets a 35×30 frame.
        /// </summary>
        static Frame CreateIconFrame(Color light, Color dark, double height, Image image)
        {
            var frame = new Frame
            {
                CornerRadius = 0,
                HeightRequest = height,
                WidthRequest = 35,
                Padding = new Thickness(0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(7, 7, 0, 7),
                Content = image
            };
            // The background follows the current app theme and updates if the theme changes while
            // the cell is shown.
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, light, dark);
            return frame;
        }

        static Image CreateIconImage(string light, string dark)
        {
            var image = new Image { Aspect = Aspect.AspectFill, Margin = new Thickness(0) };
            // The two file names convert implicitly to file ImageSources, and the one shown
            // follows the app theme.
            image.SetOnAppTheme<ImageSource>(Image.SourceProperty, light, dark);
            return image;
        }

        static Label CreateTemplateLabel(string path, double height)
        {
            var label = new Label
            {
                WidthRequest = 250,
                HeightRequest = height,
                FontSize = Device.RuntimePlatform == Device.iOS ? 16 : 15,
                FontFamily = "Montserrat_Medium",
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The path is resolved against the cell's BindingContext, so the label shows the
            // matching property of the item.
            label.SetBinding(Label.TextProperty, path);
            label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            return label;
        }
    }
}
