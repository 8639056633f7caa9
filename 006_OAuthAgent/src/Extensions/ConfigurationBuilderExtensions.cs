/*
 * Builds the configuration added so far to read the key file path for the given section, falling
 * back to a fixed path when none is set, and then registers encryption keys loaded from that file.
 */
using System;
using Extensions.Cryptography.Extensions;
using Microsoft.Extensions.Configuration;

namespace OAuthAgent.Extensions
{
    public static class ConfigurationBuilderExtensions
    {
        public static IConfigurationBuilder AddTokenHandlerEncryptionKeys(this IConfigurationBuilder builder,
            string sectionName = "TokenHandler")
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // Only sources added to the builder before this call can supply the key path.
            var config = builder.Build();
            var filePath = config.GetKeyFilePath(sectionName);
            var fullPath = !string.IsNullOrWhiteSpace(filePath) ? filePath : "/etc/quarovia/keys/token.key";

            return builder.AddEncryptionKeys(fullPath, true, true, sectionName);
        }
    }
}
