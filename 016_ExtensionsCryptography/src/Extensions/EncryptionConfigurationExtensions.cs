/*
 * Reads the KeyPath setting from a configuration or from one of its sections.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace Extensions.Cryptography.Extensions
{
    public static class EncryptionConfigurationExtensions
    {
        public static string GetKeyFilePath(this IConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            return configuration.GetValue<string>("KeyPath");
        }

        /// <summary>
        /// Example: subSection "Encryption" reads "Encryption:KeyPath". A null configuration
        /// reaches the other overload as null and throws ArgumentNullException.
        /// </summary>
        public static string GetKeyFilePath(this IConfiguration configuration, string subSection)
        {
            return (configuration?.GetSection(subSection)).GetKeyFilePath();
        }
    }
}
