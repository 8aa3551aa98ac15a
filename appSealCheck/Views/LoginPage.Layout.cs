/*
 * Builds the login screen in code: named entries and a button, bound to view-model properties,
 * with light/dark theme colors.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace appSealCheck.Views
{
    public partial class LoginPage : ContentPage
    {
        private Entry txtMail;
        private Entry txtPassword;
        private Label lblClickResetPassword;
        private ImageButton BtnLogin;

        private void InitializeComponent()
        {
            txtMail = new Entry();
            txtPassword = new Entry();
            lblClickResetPassword = new Label();
            BtnLogin = new ImageButton();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("txtMail", txtMail);
            if (txtMail.StyleId == null)
                txtMail.StyleId = "txtMail";
            nameScope.RegisterName("txtPassword", txtPassword);
            if (txtPassword.StyleId == null)
                txtPassword.StyleId = "txtPassword";
            nameScope.RegisterName("lblClickResetPassword", lblClickResetPassword);
            if (lblClickResetPassword.StyleId == null)
                lblClickResetPassword.StyleId = "lblClickResetPassword";
            nameScope.RegisterName("BtnLogin", BtnLogin);
            if (BtnLogin.StyleId == null)
                BtnLogin.StyleId = "BtnLogin";

            NavigationPage.SetHasNavigationBar(this, false);

            var rootScroll = new ScrollView();

            var rootLayout = new StackLayout
            {
                Padding = new Thickness(0)
            };
            rootLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var outerGrid = new Grid();

            var framePanel = new StackLayout
            {
                Margin = new Thickness(10, 20, 10, 0)
            };

            var backgroundFrame = new Frame
            {
                HasShadow = false,
                HeightRequest = 750,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            backgroundFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var centerPanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            centerPanel.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var formGrid = new Grid
            {
                RowSpacing = Device.RuntimePlatform == Device.iOS ? 18 : 15
            };
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(320) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Logo
            var logoPanel = new StackLayout();
            Grid.SetRow(logoPanel, 0);
            var logo = new Image
            {
                HeightRequest = 280,
                WidthRequest = 250
            };
            logo.SetOnAppTheme<ImageSource>(Image.SourceProperty, "FENRAVEX_1.jpg", "FENRAVEX_1D.jpg");
            logoPanel.Children.Add(logo);
            formGrid.Children.Add(logoPanel);

            // Title
            var titlePanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(titlePanel, 2);
            var title = new Label
            {
                Text = "¡Bienvenido!",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.RuntimePlatform == Device.iOS ? 35 : 38,
                WidthRequest = 500,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "Montserrat_Bold",
                Padding = new Thickness(0, 0, 0, 0)
            };
            title.SetAppThemeColor(Label.TextColorProperty, ResourceColor("colorTituloL"), ResourceColor("colorTituloD"));
            titlePanel.Children.Add(title);
            formGrid.Children.Add(titlePanel);

            // E-mail
            var emailPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                HeightRequest = 80
            };
            Grid.SetRow(emailPanel, 3);
            var emailFrame = new Frame
            {
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(20, 1, 1, 1),
                CornerRadius = 15,
                HeightRequest = 79
            };
            emailFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            emailFrame.SetAppThemeColor(Frame.BorderColorProperty, ResourceColor("colorBordeL"), ResourceColor("colorTituloD"));
            emailFrame.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, new SolidColorBrush(Color.White), new SolidColorBrush(Color.Black));
            var emailStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            txtMail.WidthRequest = 250;
            txtMail.HeightRequest = 55;
            txtMail.Placeholder = "Correo";
            txtMail.SetAppThemeColor(Entry.PlaceholderColorProperty, ResourceColor("colorFondoL"), ResourceColor("colorFondoD"));
            txtMail.FontSize = Device.RuntimePlatform == Device.iOS ? 16 : 18;
            txtMail.FontFamily = "Montserrat_Medium";
            txtMail.Margin = new Thickness(0, 0, 15, 0);
            txtMail.HorizontalOptions = LayoutOptions.CenterAndExpand;
            txtMail.VerticalOptions = LayoutOptions.Center;
            txtMail.Keyboard = Keyboard.Email;
            txtMail.HorizontalTextAlignment = TextAlignment.Start;
            txtMail.MaxLength = 60;
            txtMail.SetBinding(Entry.TextProperty, "EmailTxt", BindingMode.TwoWay);
            txtMail.SetAppThemeColor(Entry.TextColorProperty, ResourceColor("colorFondoL"), ResourceColor("colorFondoD"));
            txtMail.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            txtMail.SetBinding(VisualElement.IsEnabledProperty, "IsEnabledTxt");
            emailStack.Children.Add(txtMail);
            emailFrame.Content = emailStack;
            emailPanel.Children.Add(emailFrame);
            formGrid.Children.Add(emailPanel);

            // Password
            var passwordPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                Margin = new Thickness(0),
                HeightRequest = 80
            };
            Grid.SetRow(passwordPanel, 4);
            var passwordFrame = new Frame
            {
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(20, 1, 1, 1),
                CornerRadius = 15,
                HeightRequest = 79
            };
            passwordFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            passwordFrame.SetAppThemeColor(Frame.BorderColorProperty, ResourceColor("colorBordeL"), ResourceColor("colorTituloD"));
            passwordFrame.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, new SolidColorBrush(Color.White), new SolidColorBrush(Color.Black));
            var passwordStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            txtPassword.WidthRequest = 250;
            txtPassword.HeightRequest = 55;
            txtPassword.Placeholder = "Contraseña";
            txtPassword.SetAppThemeColor(Entry.PlaceholderColorProperty, ResourceColor("colorFondoL"), ResourceColor("colorFondoD"));
            txtPassword.FontSize = Device.RuntimePlatform == Device.iOS ? 16 : 18;
            txtPassword.FontFamily = "Montserrat_Medium";
            txtPassword.Margin = new Thickness(0, 0, 15, 0);
            txtPassword.HorizontalOptions = LayoutOptions.CenterAndExpand;
            txtPassword.VerticalOptions = LayoutOptions.Center;
            txtPassword.Keyboard = Keyboard.Text;
            txtPassword.IsPassword = true;
            txtPassword.HorizontalTextAlignment = TextAlignment.Start;
            txtPassword.MaxLength = 20;
            txtPassword.SetBinding(Entry.TextProperty, "PasswordTxt", BindingMode.TwoWay);
            txtPassword.SetAppThemeColor(Entry.TextColorProperty, ResourceColor("colorFondoL"), ResourceColor("colorFondoD"));
            txtPassword.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            txtPassword.SetBinding(VisualElement.IsEnabledProperty, "IsEnabledTxt");
            passwordStack.Children.Add(txtPassword);
            passwordFrame.Content = passwordStack;
            passwordPanel.Children.Add(passwordFrame);
            formGrid.Children.Add(passwordPanel);

            // Remember password and reset link
            var optionsPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 320,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5),
                Padding = new Thickness(0, 0, 0, 0)
            };
            Grid.SetRow(optionsPanel, 5);
            var rememberCheck = new CheckBox
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            rememberCheck.SetAppThemeColor(CheckBox.ColorProperty, ResourceColor("colorBordeL"), ResourceColor("colorBordeD"));
            rememberCheck.SetBinding(VisualElement.IsEnabledProperty, "IsEnabledTxt", BindingMode.TwoWay);
            rememberCheck.SetBinding(CheckBox.IsCheckedProperty, "RecordarCheck", BindingMode.TwoWay);
            optionsPanel.Children.Add(rememberCheck);

            var rememberLabel = new Label
            {
                Text = "Recordar contraseña",
                FontSize = 11,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "Montserrat_Medium"
            };
            rememberLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("colorBordeL"), ResourceColor("colorBordeD"));
            optionsPanel.Children.Add(rememberLabel);

            var spacer = new Image
            {
                WidthRequest = 5
            };
            optionsPanel.Children.Add(spacer);

            lblClickResetPassword.Text = "¿Olvidaste tu contraseña?";
            lblClickResetPassword.SetAppThemeColor(Label.TextColorProperty, ResourceColor("colorTituloL"), ResourceColor("colorTituloD"));
            lblClickResetPassword.FontSize = 11;
            lblClickResetPassword.VerticalOptions = LayoutOptions.Center;
            lblClickResetPassword.FontFamily = "Montserrat_Medium";
            optionsPanel.Children.Add(lblClickResetPassword);
            formGrid.Children.Add(optionsPanel);

            // Login button
            var loginPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5)
            };
            Grid.SetRow(loginPanel, 6);
            BtnLogin.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "InicioSesionL.png", "InicioSesionD.png");
            BtnLogin.Clicked += BtnLogin_Clicked;
            BtnLogin.HeightRequest = 60;
            BtnLogin.WidthRequest = 280;
            BtnLogin.BorderWidth = 0;
            loginPanel.Children.Add(BtnLogin);
            formGrid.Children.Add(loginPanel);

            // Busy indicator
            var indicatorPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0)
            };
            Grid.SetRow(indicatorPanel, 1);
            var loginIndicator = new ActivityIndicator
            {
                Color = new Color(0.6980392336845398, 0.6980392336845398, 0, 1),
                Scale = 0.8
            };
            loginIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningTxt");
            loginIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleTxt");
            indicatorPanel.Children.Add(loginIndicator);
            formGrid.Children.Add(indicatorPanel);

            centerPanel.Children.Add(formGrid);
            backgroundFrame.Content = centerPanel;
            framePanel.Children.Add(backgroundFrame);
            outerGrid.Children.Add(framePanel);
            rootLayout.Children.Add(outerGrid);
            rootScroll.Content = rootLayout;
            Content = rootScroll;
        }

        /// <summary>
        /// Reads a color from application resources; the cast fails if the entry isn't a Color.
        /// </summary>
        private static Color ResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }
    }
}
