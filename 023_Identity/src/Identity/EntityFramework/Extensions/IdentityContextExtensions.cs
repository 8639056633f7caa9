/*
 * Reads global authentication settings from either the LDAP or the identity database context and
 * turns the stored text into typed values, falling back to defaults. Each method first rejects a
 * null context. It then queries Settings for the first row whose Type is Global and whose Name
 * matches a fixed key, and parses that row's Value. The two authentication-mode readers run
 * identical logic against different context types. A missing or unparseable row yields a default
 * rather than an exception.
 */
namespace Identity.EntityFramework.Extensions
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using AutoMapper;
    using Identity;
    using Identity.Configuration;
    using Identity.EntityFramework.Entities;
    using MideNo.Identity.EntityFramework.Entities;
    using Identity.EntityFramework.Entities.Ldap;
    using Microsoft.EntityFrameworkCore;

    internal static class IdentityContextExtensions
    {
        public static async Task<AuthenticationMode> GetAuthenticationModeAsync(this LdapContext source, CancellationToken cancellationToken = default)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            // No ordering is applied, so if several Global rows share this name, the code does not
            // fix which one is read.
            var setting = await source.Settings.FirstOrDefaultAsync(x => x.Type == SettingType.Global && x.Name == nameof(AuthenticationMode), cancellationToken);
            // Parsing as short means "70000" overflows and, like "abc", "0" or "-1", falls to the
            // Windows default; "2" passes and is cast to enum value 2 with no check that it is
            // defined.
            if (setting != null && short.TryParse(setting.Value, out var id) && id > 0)
            {
                return (AuthenticationMode)id;
            }
            else
            {
                return AuthenticationMode.Windows;
            }
        }

        /// <summary>
        /// Same lookup and parsing as the LdapContext overload, but against IdentityContext's
        /// Settings.
        /// </summary>
        public static async Task<AuthenticationMode> GetAuthenticationModeAsync(this IdentityContext source, CancellationToken cancellationToken = default)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            var setting = await source.Settings.FirstOrDefaultAsync(x => x.Type == SettingType.Global && x.Name == nameof(AuthenticationMode), cancellationToken);
            if (setting != null && short.TryParse(setting.Value, out var id) && id > 0)
            {
                return (AuthenticationMode)id;
            }
            else
            {
                return AuthenticationMode.Windows;
            }
        }

        public static async Task<bool> GetDisplayLdapErrorsAsync(this LdapContext source, CancellationToken cancellationToken = default)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            var setting = await source.Settings.FirstOrDefaultAsync(x => x.Type == SettingType.Global && x.Name == "DisplayLdapErrors", cancellationToken);
            // bool.TryParse accepts only "true" or "false" in any letter case, so "1" or "yes"
            // yields false.
            if (setting != null && bool.TryParse(setting.Value, out var val))
            {
                return val;
            }
            else
            {
                return false;
            }
        }

        public static async Task<string> GetDefaultAccessAsync(this LdapContext source, CancellationToken cancellationToken = default)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            var setting = await source.Settings.FirstOrDefaultAsync(x => x.Type == SettingType.Global && x.Name == "DefaultAccess", cancellationToken);
            // The stored text is returned unparsed; null means no matching row.
            if (setting != null)
            {
                return setting.Value;
            }
            else
            {
                return null;
            }
        }

    }
}
