using Duende.IdentityServer.Models;

namespace AuthenticationServer.Configuration
{
    /// <summary>
    ///     Define API scopes for IdentitySever.
    /// </summary>
    public static class ApiScopes
    {
        /// <summary>
        ///     Gets the authentication API scopes.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ApiScope> GetAuthApiScopes()
        {
            // Each call builds new instances. These names must equal those listed on
            // Resources.AuthApi exactly.
            return new[]
            {
                new ApiScope {
                    // Emphasize flags this broader grant on the consent screen.
                    Name = "authapi.full_access", DisplayName = "Full access to authentication api",
                    Emphasize = true
                },
                new ApiScope {
                    Name = "authapi.read_access", DisplayName = "Read access to authentication api"
                }
            };
        }

        /// <summary>
        ///     Gets the Adviser API scopes.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ApiScope> GetAdviserApiScopes()
        {
            return new[]
            {
                new ApiScope {
                    // These names keep the dotted "adviser.api." prefix, unlike the underscore
                    // form used elsewhere; Resources.AdviserApi lists both of them verbatim.
                    Name = "adviser.api.standard",
                    DisplayName = "Standard read access to adviser data, and write access to configuration data"
                },
                new ApiScope {
                    Name = "adviser.api.write_scores", DisplayName = "Write access for metric scores",
                    Emphasize = true
                }
            };
        }

        /// <summary>
        ///     Gets the Plans API scopes.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ApiScope> GetPlansApiScopes()
        {
            return new[]
            {
                new ApiScope { Name = "capacityplansapi.read_access", DisplayName = "Read access to Capacity Plans api" }
            };
        }

        /// <summary>
        ///     Gets the HRE API scopes.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ApiScope> GetHreApiScopes()
        {
            return new[]
            {
                new ApiScope { Name = "hreapi.read_access", DisplayName = "Read access to Health, Risk & Efficiency api" }
            };
        }

        /// <summary>
        ///     Gets the Metrics API scopes.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ApiScope> GetMetricsApiScopes()
        {
            return new[]
            {
                new ApiScope { Name = "metricsapi.read_access", DisplayName = "Read access to Metrics api" }
            };
        }

        /// <summary>
        ///     Gets the Collectors API scopes.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ApiScope> GetCollectorsApiScopes()
        {
            return new[]
            {
                new ApiScope { Name = "collectorsapi.read_access", DisplayName = "Read access to Collectors api" }
            };
        }

        /// <summary>
        ///     Gets the full access API scope.
        /// </summary>
        /// <returns></returns>
        public static ApiScope GetFullAccessApiScope()
        {
            // No ApiResource in Resources lists this scope name.
            return new ApiScope { Name = "capacitymanagement.full_access", DisplayName = "Full access to Capacity Management apis" };
        }

        /// <summary>
        ///     Gets the VCM API scopes.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ApiScope> GetVcmApiScopes()
        {
            // Repeats the three read scopes from the Plans, HRE and Metrics methods, with the same
            // names and display names; registering this list alongside those lists yields each
            // name twice.
            return new[]
            {
                new ApiScope { Name = "capacityplansapi.read_access", DisplayName = "Read access to Capacity Plans api" },
                new ApiScope { Name = "hreapi.read_access", DisplayName = "Read access to Health, Risk & Efficiency api" },
                new ApiScope { Name = "metricsapi.read_access", DisplayName = "Read access to Metrics api" }
            };
        }


        /// <summary>
        ///     Gets the token handler scopes.
        /// </summary>
        /// <returns></returns>
        public static ApiScope GetTokenHandlerScopes()
        {
            // Same name as the TokenHandler resource in Resources, which lists it as its only
            // scope.
            return new ApiScope { Name = "token.handler", DisplayName = "Access to token handler" };
        }
    }
}
