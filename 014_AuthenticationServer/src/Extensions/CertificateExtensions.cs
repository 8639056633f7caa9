/*
 * Registers an RS256 signing certificate with the IdentityServer builder. It walks the named
 * configuration sections in order and binds each one onto the same ClientCertificate object. It
 * stops at the first section that supplies a CertificatePath, then loads the certificate from that
 * file.
 */
using Core.Api.Extensions;
using Core.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace AuthenticationServer.Extensions
{
    public static class CertificateExtensions
    {
        public static void AddCertificateFromFile(this IIdentityServerBuilder builder, IDictionary<string, IConfigurationSection> optionSections, ILogger logger)
        {
            var ssl = new ClientCertificate();
            foreach (var item in optionSections)
            {
                // Binding reuses one object for every section, so the loop stops as soon as a
                // binding leaves CertificatePath non-empty. If no section supplies a path, the
                // loop ends with an empty path and loading still runs with it.
                item.Value.Bind(ssl);

                if (string.IsNullOrEmpty(ssl.CertificatePath))
                {
                    logger.LogDebug($"{item.Key} options not found.");
                    continue;
                }
                else
                {
                    logger.LogDebug($"Using {item.Key} Ssl options.");
                    break;
                }
            }

            logger.LogDebug($"Adding SigningKeyCredentials from file '{ssl.CertificatePath}'.");

            builder.AddSigningCredential(ssl.LoadFromFile(), "RS256");
        }
    }
}
