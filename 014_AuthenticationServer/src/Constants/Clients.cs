/*
 * Client identifier constants used to register or refer to IdentityServer clients.
 */
namespace AuthenticationServer.Constants
{
    public class Clients
    {
        public const string CapacityManagementUi = "capacitymanagementui";
        public const string Swagger = "swagger";

        public const string AutomatedAnalytics = "automatedanalytics";
    }
}
