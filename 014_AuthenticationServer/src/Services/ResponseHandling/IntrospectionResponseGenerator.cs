/*
 * Builds the token introspection response as a dictionary. It adds refresh-token fields that are
 * read from a custom validation result subclass. An inactive token gives only "active": false plus
 * any refresh fields. An active token whose expected scopes pass the base check gives its
 * non-scope claims, "active": true, the refresh fields again, and a space-separated scope list
 * limited to the API's scopes. A success event is raised for inactive and active tokens, but not
 * when the scope check fails.
 */
using Duende.IdentityServer.Events;
using Duende.IdentityServer.ResponseHandling;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Validation;
using Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Microsoft.Extensions.Logging;
using AuthenticationServer.Extensions;

namespace AuthenticationServer.Services.ResponseHandling
{
    /// <summary>
    /// Shares its name with the library base class, which is why that base is written with its full
    /// namespace.
    /// </summary>
    public class IntrospectionResponseGenerator : Duende.IdentityServer.ResponseHandling.IntrospectionResponseGenerator
    {
        public IntrospectionResponseGenerator(IEventService events, ILogger<Duende.IdentityServer.ResponseHandling.IntrospectionResponseGenerator> logger)
           : base(events, logger)
        { }

        public override async Task<Dictionary<string, object>> ProcessAsync(IntrospectionRequestValidationResult validationResult)
        {
            Logger.LogTrace("Creating introspection response");

            // This is the inactive default, returned as-is for inactive tokens and failed scope
            // checks.
            var response = new Dictionary<string, object>
            {
                { "active", false }
            };

            // Refresh updated values will be in the custom validated IntrospectionRequestValidationResult
            bool? refreshActive = null;
            long? refreshExpires = null;

            // Only the custom result type carries refresh data. With any other type, both values
            // stay null and the refresh fields are left out.
            if (validationResult is AuthenticationServer.Services.Validation.IntrospectionRequestValidationResult custom)
            {
                refreshActive = custom.IsRefreshActive;
                // Stored as Unix milliseconds, not the seconds used by the standard exp claim.
                refreshExpires = custom.RefreshExpires?.ToUnixTimeMilliseconds();
            }

            // Refresh fields are added to the inactive response as well, so a client can see
            // refresh state for an expired access token.
            if (refreshActive != null)
            {
                response.Add("refresh_active", refreshActive.Value);
            }
            if (refreshExpires != null)
            {
                response.Add("refresh_exp", refreshExpires.Value);
            }

            // invalid token
            if (validationResult.IsActive == false)
            {
                Logger.LogDebug("Creating introspection response for inactive token.");
                await Events.RaiseAsync(new TokenIntrospectionSuccessEvent(validationResult));
                return response;
            }

            // When the scopes do not match, the inactive response is returned without raising any
            // event.
            var scopeValid = await AreExpectedScopesPresentAsync(validationResult);
            if (!scopeValid)
            {
                return response;
            }
            // valid token

            Logger.LogDebug("Creating introspection response for active token.");
            // This replaces the dictionary, dropping the entries added above, so the refresh
            // fields are added again below.
            response = validationResult.Claims.Where(c => c.Type != "scope").ToClaimsDictionary();
            response.Add("active", true);
            if (refreshActive != null)
            {
                response.Add("refresh_active", refreshActive);
            }
            if (refreshExpires != null)
            {
                response.Add("refresh_exp", refreshExpires.Value);
            }

            var allowedScopes = validationResult.Api.Scopes;
            var scopes = validationResult.Claims
                .Where(c => c.Type == "scope")
                .Select(x => x.Value);

            // Keeps only the scopes the API declares. With scope claims read, write and admin and
            // API scopes read and write, the value is "read write".
            scopes = scopes.Where(x => allowedScopes.Contains(x));
            response.Add("scope", String.Join(" ", scopes));
            await Events.RaiseAsync(new TokenIntrospectionSuccessEvent(validationResult));

            return response;
        }
    }
}
