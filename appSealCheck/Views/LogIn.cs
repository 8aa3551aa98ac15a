namespace appSealCheck.Views
{
    //Sesión del usuario que inició sesión
    public static class LogIn
    {
        public static string username;
        public static string rol_name;
    }
}
