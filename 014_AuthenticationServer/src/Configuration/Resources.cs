/*
 * Defines the APIs that IdentityServer issues tokens for. Each static property builds an
 * ApiResource with a name, a hashed secret, the user claims to request and the scope names it
 * accepts. The scope names must match those defined in ApiScopes, because IdentityServer links a
 * requested scope to every resource that lists it. Several resources share scopes, so one scope
 * request can target more than one API.
 */
using Duende.IdentityModel;
using Duende.IdentityServer.Models;

namespace AuthenticationServer.Configuration
{
    /// <summary>
    ///     Defines the resources exposed under AuthenticationServer.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        ///     Gets the authentication API.
        /// </summary>
        /// <value>authentication</value>
        public static ApiResource AuthApi
        {
            get
            {
                // The getter builds a new instance on every read, so changes to a returned
                // resource never carry over to the next access.
                var apiResource = new ApiResource();
                apiResource.Name = "authentication.api";
                apiResource.DisplayName = "Authentication Api";
                apiResource.Description = "Api to access user authentication data";
                // The literal is stored as its SHA-256 hash, which is the form IdentityServer
                // compares against when this API presents its secret.
                apiResource.ApiSecrets.Add(new Secret("AUTHENTICATION_API_SECRET".Sha256()));
                // Claim types listed here are requested for access tokens issued for this
                // resource.
                apiResource.UserClaims.Add(JwtClaimTypes.Profile);
                // Both names must match the scopes from ApiScopes.GetAuthApiScopes. A client
                // granted either scope gets a token whose audience includes authentication.api.
                apiResource.Scopes.Add("authapi.full_access");
                apiResource.Scopes.Add("authapi.read_access");
                return apiResource;
            }
        }

        /// <summary>
        ///     Gets the Adviser API.
        /// </summary>
        /// <value>Adviser</value>
        public static ApiResource AdviserApi
        {
            get
            {
                var apiResource = new ApiResource();
                apiResource.Name = "adviser.api";
                apiResource.DisplayName = "Vityl Adviser Api";
                apiResource.Description = "Api to access Vityl Adviser data";
                apiResource.ApiSecrets.Add(new Secret("ADVISER_API_SECRET".Sha256()));
                // Unlike the other APIs, this one requests the name claim rather than profile.
                apiResource.UserClaims.Add(JwtClaimTypes.Name);
                apiResource.Scopes.Add("adviser.api.standard");
                // Matches ApiScopes.GetAdviserApiScopes, where write_scores is the scope marked
                // Emphasize.
                apiResource.Scopes.Add("adviser.api.write_scores");
                return apiResource;
            }
        }

        /// <summary>
        ///     Gets the Plans API.
        /// </summary>
        /// <value>Plans</value>
        public static ApiResource PlansApi
        {
            get
            {
                var apiResource = new ApiResource();
                apiResource.Name = "capacityplans.api";
                apiResource.DisplayName = "Capacity Plans Api";
                apiResource.Description = "Api to access plans data";
                apiResource.ApiSecrets.Add(new Secret("PLANS_API_SECRET".Sha256()));
                apiResource.UserClaims.Add(JwtClaimTypes.Profile);
                // VcmApi also lists this scope, so it targets both capacityplans.api and vcm.api.
                apiResource.Scopes.Add("capacityplansapi.read_access");
                return apiResource;
            }
        }

        /// <summary>
        ///     Gets the Metrics API.
        /// </summary>
        /// <value>Metrics</value>
        public static ApiResource MetricsApi
        {
            get
            {
                var apiResource = new ApiResource();
                apiResource.Name = "metrics.api";
                apiResource.DisplayName = "Metrics Api";
                apiResource.Description = "Api to access metrics data";
                apiResource.ApiSecrets.Add(new Secret("METRICS_API_SECRET".Sha256()));
                apiResource.UserClaims.Add(JwtClaimTypes.Profile);
                // Shared with VcmApi in the same way as the plans scope.
                apiResource.Scopes.Add("metricsapi.read_access");
                return apiResource;
            }
        }

        /// <summary>
        ///     Gets the HRE API.
        /// </summary>
        /// <value>HRE</value>
        public static ApiResource HreApi
        {
            get
            {
                var apiResource = new ApiResource();
                apiResource.Name = "hre.api";
                apiResource.DisplayName = "Health, Risk, & Efficiency Api";
                apiResource.Description = "Api to access hre data";
                apiResource.ApiSecrets.Add(new Secret("HRE_API_SECRET".Sha256()));
                apiResource.UserClaims.Add(JwtClaimTypes.Profile);
                // Adds the Permission claim type, the same type IsOwnerHandler checks, which makes
                // those claims available to this API.
                apiResource.UserClaims.Add("Permission");
                apiResource.Scopes.Add("hreapi.read_access");
                return apiResource;
            }
        }

        /// <summary>
        ///     Gets the Collectors API.
        /// </summary>
        /// <value>Collectors</value>
        public static ApiResource CollectorsApi
        {
            get
            {
                var apiResource = new ApiResource();
                apiResource.Name = "collectors.api";
                apiResource.DisplayName = "Collectors Api";
                apiResource.Description = "Api to access collectors data";
                apiResource.ApiSecrets.Add(new Secret("COLLECTORS_API_SECRET".Sha256()));
                apiResource.UserClaims.Add(JwtClaimTypes.Profile);
                // No other resource here lists this scope.
                apiResource.Scopes.Add("collectorsapi.read_access");
                return apiResource;
            }
        }


        /// <summary>
        ///     Gets the VCM API.
        /// </summary>
        /// <value>VCM</value>
        public static ApiResource VcmApi
        {
            get
            {
                var apiResource = new ApiResource();
                apiResource.Name = "vcm.api";
                apiResource.DisplayName = "Vityl Capacity Management Api";
                apiResource.Description = "Api to access combined plans, metrics, and hre data";
                apiResource.ApiSecrets.Add(new Secret("VCM_API_SECRET".Sha256()));
                apiResource.UserClaims.Add(JwtClaimTypes.Profile);
                apiResource.UserClaims.Add("Permission");
                // VcmApi has no scope of its own. It reuses the HRE, plans and metrics read
                // scopes, so a token for any of them can also carry vcm.api as an audience.
                apiResource.Scopes.Add("hreapi.read_access");
                apiResource.Scopes.Add("capacityplansapi.read_access");
                apiResource.Scopes.Add("metricsapi.read_access");
                return apiResource;
            }
        }

        /// <summary>
        /// Gets the token handler.
        /// </summary>
        /// <value>
        /// The token manager resource.
        /// </value>
        public static ApiResource TokenHandler
        {
            get
            {
                var apiResource = new ApiResource();
                // The name and scope share the value token.handler, matching
                // ApiScopes.GetTokenHandlerScopes. No display name, description or user claims are
                // set.
                apiResource.Name = "token.handler";
                apiResource.ApiSecrets.Add(new Secret("TOKEN_HANDLER_SECRET".Sha256()));
                apiResource.Scopes.Add("token.handler");
                return apiResource;
            }
        }
    }
}
