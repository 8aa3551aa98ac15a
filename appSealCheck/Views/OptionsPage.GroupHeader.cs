/*
 * Builds the row template for the group headers of a list on the options page. Each header is a
 * horizontal bar holding a bold label and a button, both colored for the light or dark app theme.
 * The button raises Button_Clicked and carries the group's Key as its CommandParameter. Label
 * colors come from ObtenerColor, which checks the page's resources before the application's.
 */
using Xamarin.Forms;

namespace appSealCheck.Views
{
    public partial class OptionsPage : ContentPage
    {
        private DataTemplate CrearTemplateGrupo()
        {
            // The factory runs for each header cell created, so every header gets its own controls
            // and click subscription.
            return new DataTemplate(() =>
            {
                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                stack.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

                var lblAgrupado = new Label
                {
                    Text = "Agrupado por: ",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                    FontFamily = "Montserrat_SemiBold",
                    VerticalOptions = LayoutOptions.Center
                };
                lblAgrupado.SetAppThemeColor(Label.TextColorProperty, ObtenerColor("colorTituloL"), ObtenerColor("colorTituloD"));
                stack.Children.Add(lblAgrupado);

                var btnDetalle = new Button
                {
                    StyleId = "btnDetalle",
                    Text = "N° Contenedor - Guía",
                    WidthRequest = 200,
                    HeightRequest = 40,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    FontSize = 12,
                    FontFamily = "Montserrat_Medium"
                };
                btnDetalle.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
                btnDetalle.Clicked += Button_Clicked;
                // Binds to Key on the header's binding context, so the click handler can tell
                // which group was pressed.
                btnDetalle.SetBinding(Button.CommandParameterProperty, "Key");
                stack.Children.Add(btnDetalle);

                return new ViewCell
                {
                    Height = 40,
                    View = stack
                };
            });
        }

        private Color ObtenerColor(string clave)
        {
            // Page resources take precedence; a key missing from both dictionaries makes the
            // application indexer throw, and a value that is not a Color fails the cast.
            if (Resources != null && Resources.TryGetValue(clave, out object valor))
            {
                return (Color)valor;
            }
            return (Color)Application.Current.Resources[clave];
        }
    }
}
