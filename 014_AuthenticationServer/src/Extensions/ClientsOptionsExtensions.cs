/*
 * Looks up per-client option objects and flattens their redirect settings. For a non-blank id, the
 * lookups fall back to a fresh ClientOptions that holds only the requested id when nothing
 * matches. Callers therefore get defaults rather than a missing-client result. The two URI helpers
 * merge a list property with a single-value property into one sequence with blanks removed and
 * case-insensitive duplicates collapsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AuthenticationServer.Configuration;

namespace AuthenticationServer.Extensions
{
    public static class ClientsOptionsExtensions
    {
        /// <summary>
        /// This is a shared read-only empty list, used when a URI list property is null, so no new
        /// empty list is allocated per call.
        /// </summary>
        private static readonly IList<string> EmptyStrings = Array.Empty<string>();

        public static ClientOptions GetClient(this ClientsOptions source, string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
                throw new ArgumentNullException(nameof(clientId));

            // Matching ignores case, so "Portal" finds an entry stored as "portal". If several
            // entries match, the first one wins.
            var client = source.FirstOrDefault(x => string.Equals(x.ClientId, clientId, StringComparison.InvariantCultureIgnoreCase));
            if (client == null)
                client = new ClientOptions { ClientId = clientId };

            return client;
        }

        public static ClientOptions GetClient(this IDictionary<string, ClientOptions> source, string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
                throw new ArgumentNullException(nameof(clientId));

            // This lookup uses the dictionary's own key comparer, so its case sensitivity depends
            // on how the dictionary was built.
            if (!source.TryGetValue(clientId, out var client))
                return new ClientOptions { ClientId = clientId };

            return client;
        }

        /// <summary>
        /// A null dictionary yields null. Otherwise the fixed id "capacitymanagementui" is looked
        /// up, with the same default fallback as GetClient.
        /// </summary>
        public static ClientOptions CapacityManagement(this IDictionary<string, ClientOptions> source)
        {
            if (source == null)
                return null;

            if (!source.TryGetValue("capacitymanagementui", out var client))
                return new ClientOptions { ClientId = "capacitymanagementui" };

            return client;
        }

        public static IEnumerable<string> GetConfiguredRedirectUris(this ClientOptions source)
        {
            if (source == null)
                return Enumerable.Empty<string>();

            var redirectUris = source.RedirectUris ?? EmptyStrings;
            var redirectUri = string.IsNullOrWhiteSpace(source.RedirectUri) ? Enumerable.Empty<string>() : new[] { source.RedirectUri };

            return redirectUris.Concat(redirectUri)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Distinct(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Works like GetConfiguredRedirectUris, but reads the post-logout list and the single
        /// post-logout URI.
        /// </summary>
        public static IEnumerable<string> GetConfiguredPostLogoutRedirectUris(this ClientOptions source)
        {
            if (source == null)
                return Enumerable.Empty<string>();

            var redirectUris = source.PostLogoutRedirectUris ?? EmptyStrings;
            var redirectUri = string.IsNullOrWhiteSpace(source.PostLogoutRedirectUri) ? Enumerable.Empty<string>() : new[] { source.PostLogoutRedirectUri };

            return redirectUris.Concat(redirectUri)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Distinct(StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
