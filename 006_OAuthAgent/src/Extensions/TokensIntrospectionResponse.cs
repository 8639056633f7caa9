/*
 * Reads refresh_active and refresh_exp from the introspection JSON; a null Json gives false and
 * null.
 */
using System.Text.Json;
using AuthenticationServer.Extensions;
using Duende.IdentityModel.Client;

namespace OAuthAgent.Extensions
{
    public class TokensIntrospectionResponse : TokenIntrospectionResponse
    {
        public bool IsRefreshActive => Json?.TryGetBoolean("refresh_active") ?? false;

        public long? RefreshExpiration => Json?.TryGetLong("refresh_exp");
    }
}
