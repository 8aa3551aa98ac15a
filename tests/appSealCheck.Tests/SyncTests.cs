/*
 * Tests the sync and verify buttons of OptionsPage against the server. A sent capture is marked as
 * sent and stored on the server with its photo, a refused one stays pending, and with no server
 * nothing changes. VerificationPage looks seals up. Each test logs in as Ana, user 1, on a new
 * phone.
 */
using System;
using System.IO;
using System.Linq;
using appSealCheck.Class;
using appSealCheck.Models;
using appSealCheck.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static appSealCheck.Tests.AppDriver;

namespace appSealCheck.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// User 1's stored capture with this seal. Single fails unless there is exactly one.
        /// </summary>
        static Capture Stored(string seal) => CaptureRepository.Instancia.GetAllCaptures(1).Single(c => c.PrimaryNumber == seal);

        [Fact]
        public void ASyncSendsAPendingCaptureWithItsSealPhotoAndMarksItSent()
        {
            OptionsPage options = Ana();
            Capture(options, "MSCU1234567", "S-300");
            // Taken before the sync, so the send time stored on the capture must be at or after
            // it.
            DateTime before = DateTime.Now;
            Tap(options, "btnSincronizar");
            // The alert counts the captures the server took, [1], and those it refused, [0].
            Assert.Equal("Sincronizado!: [1] Registrados en el Servidor. \n[0] Registros con Novedades.", Alert());

            Capture sent = Stored("S-300");
            Assert.Equal(1, sent.FlagEnviado);
            Assert.True(sent.FechaEnvio >= before);
            Assert.Equal("ic_LoadOk", Groups(options)["MSCU1234567"].Single().IconoEnviado);
            // The server appends each received capture to captures.json as one JSON line, so the
            // last line is this capture. FotoSello there is the path of the server's copy of the
            // photo.
            JObject received = JObject.Parse(File.ReadLines(Path.Combine(ServerData, "captures.json")).Last());
            Assert.Equal(("MSCU1234567", "S-300", "Puerta derecha", 1), ((string)received["ContainerNumber"], (string)received["PrimaryNumber"], (string)received["DescLocation"], (int)received["IdUser"]));
            Assert.Equal(File.ReadAllBytes(Photo), File.ReadAllBytes((string)received["FotoSello"]));

            // Nothing is pending any more, so a second sync sends nothing.
            Tap(options, "btnSincronizar");
            Assert.StartsWith("No hay pendientes", Alert());
        }

        [Fact]
        public void ACaptureTheServerRefusesStaysPendingAndCountsConNovedades()
        {
            OptionsPage options = Ana();
            string empty = Path.Combine(Folder, "vacia.jpg");
            // The server refuses a zero-byte photo file. The capture then counts under Novedades
            // and keeps FlagEnviado 0.
            File.WriteAllBytes(empty, new byte[0]);
            Environment.SetEnvironmentVariable("SEALCHECK_CAMERA", empty);
            Capture(options, "MSCU1234567", "S-400");
            Tap(options, "btnSincronizar");
            Assert.Equal("Sincronizado!: [0] Registrados en el Servidor. \n[1] Registros con Novedades.", Alert());
            Assert.Equal(0, Stored("S-400").FlagEnviado);
        }

        [Fact]
        public void WithNoServerSyncAndVerifySaySinConexionAndNothingChanges()
        {
            OptionsPage options = Ana();
            Capture(options, "MSCU1234567", "S-500");
            // A port with no listener, so the app cannot reach any server.
            Environment.SetEnvironmentVariable("SEALCHECK_SERVER", "http://127.0.0.1:" + FreePort() + "/SEALCHECK/api/");
            Tap(options, "btnSincronizar");
            Assert.StartsWith("Sin conexión: No tiene acceso al internet.", Alert());
            Assert.Equal(0, Stored("S-500").FlagEnviado);

            // Verification also needs the server. Without it, OptionsPage stays on top.
            Tap(options, "btnVerificar");
            Assert.Equal("Sin conexión: Verifique su conexión a Internet!", Alert());
            Assert.Same(options, Top<OptionsPage>());
        }

        [Fact]
        public void VerificationFindsASyncedSealAndSaysAnotherIsNotRegistered()
        {
            OptionsPage options = Ana();
            Capture(options, "TGHU7654321", "S-600");
            Tap(options, "btnSincronizar");
            Alert();
            Tap(options, "btnVerificar");
            var verification = Top<VerificationPage>();
            Tap(verification, "btnVerificar");
            Assert.Equal("Verificar: Ingrese el número de sello.", Alert());

            var result = Field<Label>(verification, "lblResultado");
            Field<Entry>(verification, "txtSello").Text = "S-600";
            Tap(verification, "btnVerificar");
            // The result label is filled after the lookup finishes, so the test waits for it.
            Assert.True(Xamarin.Forms.Headless.HeadlessPlatform.WaitFor(() => result.Text != null));
            // The date is the capture's stored Fecha in yyyy-MM-dd HH:mm:ss form, and the text
            // ends with its location.
            Assert.StartsWith("Contenedor: TGHU7654321\nFecha: " + Stored("S-600").Fecha.ToString("yyyy-MM-dd HH:mm:ss"), result.Text);
            Assert.EndsWith("Ubicación: Puerta derecha", result.Text);

            Field<Entry>(verification, "txtSello").Text = "S-999";
            Tap(verification, "btnVerificar");
            Assert.True(Xamarin.Forms.Headless.HeadlessPlatform.WaitFor(() => result.Text == "El sello S-999 no está registrado."));
            Tap(verification, "btnRegresar");
            Assert.Same(options, Top<OptionsPage>());
        }
    }
}
