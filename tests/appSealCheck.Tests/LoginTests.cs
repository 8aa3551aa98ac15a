/*
 * Tests LoginPage. The right mail and password open OptionsPage and set the static LogIn fields,
 * and a wrong or missing one gives an alert. The check box remembers the pair across starts, and
 * the reset link answers for both known and unknown mails. Ana is user 1 with the Operador role.
 */
using System.IO;
using System.Linq;
using appSealCheck.Views;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;
using static appSealCheck.Tests.AppDriver;

namespace appSealCheck.Tests
{
    public class LoginTests
    {
        [Fact]
        public void TheRightPairOpensOptionsPageForThatUser()
        {
            OptionsPage options = Ana();
            Assert.Equal("Ana Torres", LogIn.username);
            Assert.Equal("Operador", LogIn.rol_name);
            Assert.Equal(1, options.actualUser.Id);
            // The role label joins the role name with the history's version text.
            Assert.Equal("Operador [HISTORIAL v.2.0.0]", Field<Label>(options, "lblNombreRol").Text);
            Assert.Equal(Server.Replace("/api/", "/fotos/") + "ana.png", ((UriImageSource)Field<Image>(options, "imgUser").Source).Uri.ToString());
        }

        [Fact]
        public void AWrongPairOrAnEmptyFieldGivesAnAlertAndStaysOnLoginPage()
        {
            LoginPage login = LoginPage(Start());
            // Cleared first, so the last assert shows that neither failed login set it.
            LogIn.username = null;
            Field<Entry>(login, "txtMail").Text = "ana@sealcheck.test";
            Field<Entry>(login, "txtPassword").Text = "wrong";
            Tap(login, "BtnLogin");
            Assert.Equal("Iniciar sesión: Usuario o contraseña incorrectos.", Alert());

            // A null password gives the empty-field alert instead of the wrong-pair one.
            Field<Entry>(login, "txtPassword").Text = null;
            Tap(login, "BtnLogin");
            Assert.Equal("Iniciar sesión: Ingrese su correo y su contraseña.", Alert());
            Assert.IsType<LoginPage>(HeadlessPlatform.CurrentPage);
            Assert.Null(LogIn.username);
        }

        [Fact]
        public void TheTickedBoxBringsThePairBackAtTheNextStartAndTheUntickedOneForgetsIt()
        {
            LoginPage login = LoginPage(Start());
            foreach (bool ticked in new[] { true, false })
            {
                Field<Entry>(login, "txtMail").Text = "luis@sealcheck.test";
                Field<Entry>(login, "txtPassword").Text = "luis123";
                var box = HeadlessPlatform.Elements(login).OfType<CheckBox>().Single();
                // The box keeps its state across starts, so it is touched only when it differs
                // from what this round needs.
                if (box.IsChecked != ticked)
                    HeadlessPlatform.Touch(box);
                Tap(login, "BtnLogin");
                Top<OptionsPage>();
                Alert();

                // The person leaves the app, and starts it again on the same phone.
                HeadlessPlatform.Run(new StringReader(""));
                // With newPhone false, the stored properties stay in place, so the pair comes back
                // only when the ticked box saved it.
                login = LoginPage(Start(newPhone: false));
                Assert.Equal(ticked ? "luis@sealcheck.test" : null, Field<Entry>(login, "txtMail").Text);
                Assert.Equal(ticked ? "luis123" : null, Field<Entry>(login, "txtPassword").Text);
                Assert.Equal(ticked, HeadlessPlatform.Elements(login).OfType<CheckBox>().Single().IsChecked);
            }
        }

        [Fact]
        public void ResetAnswersForAKnownMailAndAnUnknownOne()
        {
            LoginPage login = LoginPage(Start());
            Tap(login, "lblClickResetPassword");
            Assert.Equal("Recuperar contraseña: Ingrese su correo.", Alert());

            Field<Entry>(login, "txtMail").Text = "ana@sealcheck.test";
            Tap(login, "lblClickResetPassword");
            Assert.Equal("Recuperar contraseña: OK", Alert());
            // The server writes each reset request to resets.txt in its data folder.
            Assert.Contains("ana@sealcheck.test", File.ReadAllText(Path.Combine(ServerData, "resets.txt")));

            Field<Entry>(login, "txtMail").Text = "nadie@sealcheck.test";
            Tap(login, "lblClickResetPassword");
            Assert.Equal("Recuperar contraseña: El correo nadie@sealcheck.test no está registrado.", Alert());
        }
    }
}
