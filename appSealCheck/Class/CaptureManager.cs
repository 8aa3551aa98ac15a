using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace appSealCheck.Class
{
    //Llamadas al servidor de SealCheck
    public class CaptureManager
    {
        public static string UrlServer =>
            Environment.GetEnvironmentVariable("SEALCHECK_SERVER") ?? "https://sync.example/SEALCHECK/api/";

        public Task<string> VerificaConexionServer()
        {
            return Post("CaptureAPI.php", "op", "0");
        }

        //Última captura registrada con ese sello, o "NO"
        public Task<string> BuscarSello(string sello)
        {
            return Post("CaptureAPI.php", "op", "2", "p", sello);
        }

        //Envía los campos (nombre, valor, nombre, valor...) al script; un fallo responde con su texto
        public static async Task<string> Post(string script, params string[] campos)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < campos.Length; i += 2)
            {
                form[campos[i]] = campos[i + 1];
            }
            try
            {
                using (var client = new HttpClient())
                {
                    var httpResponse = await client.PostAsync(UrlServer + script, new FormUrlEncodedContent(form));
                    return await httpResponse.Content.ReadAsStringAsync();
                }
            }
            catch (Exception x)
            {
                return x.Message;
            }
        }
    }
}
