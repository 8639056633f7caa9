/*
 * Treats SMTP settings as usable only when host, sender and email are non-empty and the port is
 * positive. Whitespace-only values still count as set, and null options throw.
 */
using AuthenticationServer.Configuration;
using System;

namespace AuthenticationServer.Extensions
{
    public static class SmtpOptionsExtensions
    {
        public static bool IsConfigured(this SmtpOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            return !string.IsNullOrEmpty(options.Host) && !string.IsNullOrEmpty(options.From) && !string.IsNullOrEmpty(options.Email) && options.Port > 0;
        }
    }
}
