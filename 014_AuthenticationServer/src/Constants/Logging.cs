/*
 * Logger names for authentication and user-management events, a mask for hidden sensitive values,
 * and the application name.
 */
using System;

namespace AuthenticationServer.Constants
{
    public class Logging
    {
        public const string AuthenticationEventLogger = "AuthenticationEvents";
        public const string UserManagementEventLogger = "UserManagementEvents";
        public const string SensitiveData = "********";
        public const string ApplicationName = "Vityl Console";
    }
}
