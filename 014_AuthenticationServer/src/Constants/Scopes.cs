/*
 * Scope name constants for permissions and role.
 */
namespace AuthenticationServer.Constants
{
    public class Scopes
    {
        public const string Permissions = "permissions";
        public const string Role = "role";
    }
}
