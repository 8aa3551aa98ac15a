/*
 * Runs the app's own Main with empty console input, then checks that it ends on LoginPage after
 * printing the page's controls to the console.
 */
using System;
using System.IO;
using appSealCheck.Droid;
using appSealCheck.Views;
using Xamarin.Forms.Headless;
using Xunit;

namespace appSealCheck.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartShowsLoginPage()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            Console.SetIn(new StringReader(""));
            try
            {
                MainActivity.Main(new string[0]);
            }
            finally
            {
                // Restored in finally, so a failing start does not leave the console redirected
                // for later tests.
                Console.SetOut(console);
            }
            Assert.IsType<LoginPage>(HeadlessPlatform.CurrentPage);
            Assert.Contains("== LoginPage", output.ToString());
            Assert.Contains("Entry txtMail (Correo)", output.ToString());
            Assert.Contains("Label lblClickResetPassword: ¿Olvidaste tu contraseña?", output.ToString());
        }
    }
}
