/*
 * Drives the app through its own pages on the headless Xamarin.Forms platform for the test
 * classes, which import these members statically. The static constructor runs once: it puts the
 * app's data folder inside a new temporary folder, writes a photo file for the camera, and starts
 * the SealCheckServer assembly's entry point on a free loopback port. Each test then calls Start,
 * or Login, which calls it, and works through Tap, Field, Top and Alert. Environment variables and
 * the platform are shared by the whole process, so the assembly runs its tests one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using appSealCheck.Class;
using appSealCheck.Models;
using appSealCheck.Views;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace appSealCheck.Tests
{
    // Runs the app as its start does, on the headless platform, with the server stand-in on
    // loopback and the phone's folder in a temporary one.
    public static class AppDriver
    {
        /// <summary>
        /// A new GUID for each run keeps runs apart. Folder/phone is the app's data folder and
        /// Folder/server is the server's.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "sealcheck-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string ServerData = Path.Combine(Folder, "server");
        public static readonly string Server;
        public static readonly string Photo = Path.Combine(Folder, "sello.jpg");

        static AppDriver()
        {
            // This is set first, before the platform and the app read it, so the app's database
            // and property store end up under Folder/phone, where Start deletes them.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "phone"));
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(Photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
            string port = FreePort().ToString();
            Server = "http://127.0.0.1:" + port + "/SEALCHECK/api/";
            var server = Assembly.Load("SealCheckServer").EntryPoint;
            // The server gets the port and its data folder as arguments. A background thread keeps
            // it from holding the test process open, and Start waits for it to listen.
            new Thread(() => server.Invoke(null, new object[] { new[] { port, ServerData } })) { IsBackground = true }.Start();
            HeadlessPlatform.Init();
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free port, which is then released for the
        /// caller. The tests also use it as an address where nothing listens.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // A start of the app against the server stand-in; on a new phone, with no captures and no
        // stored properties.
        public static App Start(bool newPhone = true)
        {
            Environment.SetEnvironmentVariable("SEALCHECK_SERVER", Server);
            Environment.SetEnvironmentVariable("SEALCHECK_CAMERA", Photo);
            HeadlessPlatform.Theme = OSAppTheme.Light;
            // Takes alerts left by an earlier test until none remain, so Alert answers only this
            // test's alerts.
            while (HeadlessPlatform.NextAlert(0) != null) { }
            // Reads the repository instance before the same database file is opened directly
            // below.
            _ = CaptureRepository.Instancia;
            if (newPhone)
            {
                using (var db = new SQLiteConnection(Path.Combine(Folder, "phone", "SealCheck.db3")))
                    db.DeleteAll<Capture>();
                File.Delete(Path.Combine(Folder, "phone", "PropertyStore.forms"));
            }
            var app = new App();
            HeadlessPlatform.LoadApplication(app);
            // The server starts on its own thread, so each start waits until a TCP connect to its
            // port succeeds.
            Assert.True(HeadlessPlatform.WaitFor(ServerUp));
            return app;
        }

        static bool ServerUp()
        {
            // A SocketException means nothing listens on the port yet, and WaitFor asks again.
            try { using (new TcpClient("127.0.0.1", new Uri(Server).Port)) return true; }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// Reads a public or non-public instance field by name. A wrong name makes GetField return
        /// null and so throws a NullReferenceException; a wrong type throws an
        /// InvalidCastException.
        /// </summary>
        public static T Field<T>(object page, string name) =>
            (T)page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(page);

        public static T Top<T>() where T : Page
        {
            Assert.True(HeadlessPlatform.WaitFor(() => HeadlessPlatform.CurrentPage is T), typeof(T).Name + " did not show");
            return (T)HeadlessPlatform.CurrentPage;
        }

        // The next alert, answered; its title and message.
        public static string Alert(bool answer = true)
        {
            // The answer passed to SetResult decides confirmations such as the exit question. The
            // returned text is "Title: Message", the form the tests compare.
            AlertArguments alert = HeadlessPlatform.NextAlert();
            Assert.NotNull(alert);
            alert.SetResult(answer);
            return alert.Title + ": " + alert.Message;
        }

        public static void Tap(object page, string name) => HeadlessPlatform.Touch(Field<Element>(page, name));

        public static LoginPage LoginPage(App app) => (LoginPage)((NavigationPage)app.MainPage).CurrentPage;

        // Logs in through LoginPage and answers the alert of the sync that OptionsPage starts.
        public static OptionsPage Login(string mail, string password, string firstSync = "No hay pendientes")
        {
            // Always a fresh start on a new phone, so no earlier captures or remembered login
            // carry over.
            LoginPage login = LoginPage(Start());
            Field<Entry>(login, "txtMail").Text = mail;
            Field<Entry>(login, "txtPassword").Text = password;
            Tap(login, "BtnLogin");
            var options = Top<OptionsPage>();
            // OptionsPage starts a sync as it opens. With no captures, its alert begins with "No
            // hay pendientes".
            Assert.StartsWith(firstSync, Alert());
            return options;
        }

        public static OptionsPage Ana() => Login("ana@sealcheck.test", "ana123");

        // A capture made on CapturaPage from OptionsPage's capture button.
        public static void Capture(OptionsPage options, string container, string seal)
        {
            // btnFoto takes the photo named by SEALCHECK_CAMERA. The method returns only once
            // OptionsPage is on top again.
            Tap(options, "btnCapturar");
            var captura = Top<CapturaPage>();
            Field<Entry>(captura, "txtContenedor").Text = container;
            Field<Entry>(captura, "txtSello").Text = seal;
            Field<Entry>(captura, "txtDescLocation").Text = "Puerta derecha";
            Tap(captura, "btnFoto");
            Tap(captura, "btnGuardar");
            Top<OptionsPage>();
        }

        // The rows that OptionsPage's list shows, by group.
        public static ILookup<string, Capture> Groups(OptionsPage options) =>
            (ILookup<string, Capture>)Field<ListView>(options, "lvCapturas").ItemsSource;
    }
}
