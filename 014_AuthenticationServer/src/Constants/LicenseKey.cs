/*
 * Holds the license key string as a compile-time constant.
 */
namespace AuthenticationServer.Constants
{
    public class LicenseKey
    {
        public const string License = "YOUR_IDENTITYSERVER_LICENSE_KEY";
    }
}
