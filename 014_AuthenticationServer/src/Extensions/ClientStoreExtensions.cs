/*
 * Reports whether a client requires PKCE by looking it up in the IdentityServer client store.
 */
using Duende.IdentityServer.Stores;
using System;
using System.Threading.Tasks;

namespace AuthenticationServer.Extensions
{
    public static class ClientStoreExtensions
    {
        public static async Task<bool> IsPkceClientAsync(this IClientStore source, string clientId)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // A blank id gives false without querying the store.
            if (string.IsNullOrWhiteSpace(clientId))
                return false;

            // FindEnabledClientByIdAsync yields null for unknown or disabled clients, which then
            // maps to false.
            var client = await source.FindEnabledClientByIdAsync(clientId);
            return client?.RequirePkce ?? false;
        }
    }
}
