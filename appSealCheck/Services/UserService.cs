/*
 * Posts login and password-reset requests to UserAPI.php through CaptureManager.Post, with op 1 or
 * 2 choosing the operation; every reply, errors included, comes back as text.
 */
using System.Threading.Tasks;
using appSealCheck.Class;

namespace appSealCheck.Services
{
    //Inicio de sesión y recuperación de contraseña
    public class UserService
    {
        public Task<string> Login(string mail, string password)
        {
            return CaptureManager.Post("UserAPI.php", "op", "1", "m", mail, "c", password);
        }

        public Task<string> ResetPassword(string mail)
        {
            return CaptureManager.Post("UserAPI.php", "op", "2", "m", mail);
        }
    }
}
