/*
 * The logged-in user, filled from the login reply's JSON by matching property names.
 */
namespace appSealCheck.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string NombreRol { get; set; }
        public string Foto { get; set; }
        public int IdRol { get; set; }
    }
}
