/*
 * Hands out the named loggers used for authentication and user-management events, and reads the
 * switch that forces syslog output.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;

namespace AuthenticationServer.Extensions
{
    public static class LoggerExtensions
    {
        public static ILogger GetAuthenticationEventLogger(this ILoggerFactory source)
        {
            // A null factory yields NullLogger, which discards everything, so callers can log
            // without checking for null.
            return source?.CreateLogger("AuthenticationEvents") ?? (ILogger)NullLogger.Instance;
        }

        public static ILogger GetUserManagementEventLogger(this ILoggerFactory source)
        {
            return source?.CreateLogger("UserManagementEvents") ?? (ILogger)NullLogger.Instance;
        }

        public static bool IsForceSyslog(this IConfiguration source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // If the key is missing or empty, syslog is not forced.
            return source.GetValue("IdentityProvider:Events:ForceSysLog", false);
        }
    }
}
