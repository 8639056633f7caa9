/*
 * Action names that classify authentication events as login or logout.
 */
namespace AuthenticationServer.Events
{
    public static class AuthenticationActions
    {
        public const string Login = "Login";
        public const string Logout = "Logout";
    }
}
