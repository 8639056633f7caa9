/*
 * Brings an IdentityServer configuration database up to date: it applies the schema migrations,
 * then inserts or adjusts identity resources, API resources, API scopes and clients. SeedDataAsync
 * runs the upgrade steps whose version key is above the stored version, then runs a fixed set of
 * reconcile steps on every call that gets that far, then saves. Every step shares the one
 * ConfigurationDbContext. Entities loaded or changed by one step stay tracked, so a later
 * SaveChangesAsync anywhere in the run also writes changes an earlier step left unsaved. Redirect
 * URIs come from the configured client options, and most steps check by name or value before
 * adding, so a rerun adds nothing twice.
 */
using AuthenticationServer.Configuration;
using AuthenticationServer.Extensions;
using Core.Api.Extensions;
using Core.EntityFramework.Services;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Mappers;
using Duende.IdentityServer.Models;
using Core.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiResource = Duende.IdentityServer.Models.ApiResource;
using ApiScope = Duende.IdentityServer.Models.ApiScope;
using ApiScopes = AuthenticationServer.Configuration.ApiScopes;
using Client = Duende.IdentityServer.EntityFramework.Entities.Client;
using ClientClaim = Duende.IdentityServer.EntityFramework.Entities.ClientClaim;
using ClientClaimModel = Duende.IdentityServer.Models.ClientClaim;
using ClientModel = Duende.IdentityServer.Models.Client;
using IdentityResource = Duende.IdentityServer.Models.IdentityResource;
using Resources = AuthenticationServer.Configuration.Resources;
using Secret = Duende.IdentityServer.Models.Secret;

namespace AuthenticationServer.Seeders
{
    /// <summary>
    /// Implements IContextSeeder against Duende's EF ConfigurationDbContext. Its options arrive
    /// through IOptionsSnapshot, so the configuration is the one read for the dependency scope that
    /// built the seeder.
    /// </summary>
    public class ConfigurationSeeder : IContextSeeder
    {
        /// <summary>Logger for this class</summary>
        private readonly ILogger<ConfigurationSeeder> _logger;
        /// <summary>The resource context for the application</summary>
        private readonly ConfigurationDbContext _resourceContext;
        /// <summary>The <see cref="IWebHostEnvironment"/> instance</summary>
        private readonly IWebHostEnvironment _environment;
        /// <summary>Additional client options configurations</summary>
        private readonly IDictionary<string, ClientOptions> _options;
        /// <summary>Authentication options</summary>
        private readonly AuthenticationOptions _authenticationOptions;
        /// <summary>Version list</summary>
        private readonly IDictionary<Version, List<Func<Task>>> _versions;
        /// <summary>
        /// Client options in configuration order, duplicates included. UpdateRedirectsAsync walks
        /// this list, so a client listed twice is processed twice, while _options keeps only the
        /// first entry per id.
        /// </summary>
        private readonly ClientsOptions _clientsList;

        /// <summary>Initializes a new instance of the <see cref="ConfigurationSeeder"/> class.</summary>
        /// <param name="resourceContext">The resource context.</param>
        /// <param name="environment">The <see cref="IWebHostEnvironment" /> instance</param>
        /// <param name="loggerFactory">The logger.</param>
        public ConfigurationSeeder(
            ConfigurationDbContext resourceContext,
            IWebHostEnvironment environment,
            ILoggerFactory loggerFactory,
            IOptionsSnapshot<ClientsOptions> options,
            IOptionsSnapshot<AuthenticationOptions> authenticationOptions)
        {
            // Each dependency is checked on arrival, so a missing registration fails here with
            // ArgumentNullException rather than partway through seeding.
            _logger = loggerFactory?.CreateLogger<ConfigurationSeeder>() ?? throw new ArgumentNullException(nameof(loggerFactory));
            _resourceContext = resourceContext ?? throw new ArgumentNullException(nameof(resourceContext));
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            // ClientsOptions is enumerated as a sequence of ClientOptions, which feeds both the
            // raw list and the lookup built next.
            _clientsList = options?.Value ?? throw new ArgumentNullException(nameof(options));
            // Grouping before ToDictionary collapses ids that differ only by case to their first
            // entry, which avoids a duplicate-key exception. For example, entries "Swagger" then
            // "swagger" become one key holding the first. An entry with a null ClientId still
            // makes ToDictionary throw ArgumentNullException.
            _options = _clientsList.GroupBy(x => x.ClientId, StringComparer.InvariantCultureIgnoreCase)
                                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.InvariantCultureIgnoreCase);
            _authenticationOptions = authenticationOptions?.Value ?? throw new ArgumentNullException(nameof(authenticationOptions));

            // Maps a version threshold to the steps that run when the stored version is below it.
            // From 2.10.0, the 2.13.0, 2.16.0 and 2.25.0 steps run. From an empty database with a
            // low version, every list runs, and V1 runs first so the clients later steps load
            // already exist. A two-part Version(2, 10) compares below Version(2, 10, 0), because
            // its unset build component is -1, so that step would run again.
            _versions = new Dictionary<Version, List<Func<Task>>>
            {
                { new Version(2, 5, 0), new List<Func<Task>> { Seed_V1_Async, Seed_V2_Async, Seed_V2_5_Async } },
                { new Version(2, 7, 0), new List<Func<Task>> { Seed_V2_7_Async } },
                { new Version(2, 10, 0), new List<Func<Task>> { Seed_V2_10_Async } },
                { new Version(2, 13, 0), new List<Func<Task>> { Seed_V2_13_Async } },
                { new Version(2, 16, 0), new List<Func<Task>> { Seed_V2_16_Async } },
                { new Version(2, 25, 0), new List<Func<Task>> { Seed_V2_25_Async } }
            };
        }

        /// <summary>
        /// Runs the migration first, then the version steps, then the reconcile steps, then a final
        /// save. An exception from any awaited step ends the run, and changes that are still
        /// unsaved are not written.
        /// </summary>
        public async Task SeedDataAsync(Version currentVersion)
        {
            // A null version could not be compared against the thresholds, so it is rejected
            // before the migration runs.
            if (currentVersion == null) throw new ArgumentNullException(nameof(currentVersion));

            // auto migrate the context
            await _resourceContext.Database.MigrateAsync();

            // The steps run one after another in the order _versions enumerates them and in list
            // order inside each entry. Some steps throw when capacitymanagementui or storm is
            // missing, while others only log, so whether a missing client aborts the run depends
            // on the step.
            foreach (var action in _versions.Where(x => x.Key > currentVersion).SelectMany(x => x.Value))
            {
                // Each step is awaited before the next starts, because they all use the same
                // DbContext and EF Core does not allow concurrent operations on one context.
                await action();
            }

            // These four calls run on every seeding regardless of version, so configuration
            // changes such as new redirect URIs or the environment name take effect without a
            // version bump.
            await AddOrUpdateSwaggerAsync();
            await AddOrUpdateDevOpsClientAsync();
            // Runs after the version steps, so the lifetimes and token type set here override the
            // fixed values the 2.16.0 and 2.25.0 steps write in the same run.
            await UpdateCapacityManagementAuthenticationAsync();
            await UpdateRedirectsAsync();

            // Writes the pending changes left by steps that do not save themselves:
            // UpdateRedirectsAsync, Seed_V2_Async and Seed_V2_7_Async.
            await _resourceContext.SaveChangesAsync();
        }

        #region << Private >>
        /// <summary>
        /// For every configured client it loads the stored client with both redirect collections
        /// and merges the URIs built from configuration into them. automatedanalytics is fully
        /// synchronized, so stored URIs missing from configuration are removed. Other clients only
        /// gain missing URIs. A client that is not in the database is logged and skipped. Nothing
        /// is saved here; the final save in SeedDataAsync persists it.
        /// </summary>
        protected async Task UpdateRedirectsAsync()
        {
            foreach (var clientOpts in _clientsList)
            {
                // Both collections are included so the duplicate checks and removals below compare
                // against the stored rows.
                var client = await _resourceContext.Clients.Include(x => x.RedirectUris)
                                                    .Include(x => x.PostLogoutRedirectUris)
                                                    .FirstOrDefaultAsync(x => x.ClientId == clientOpts.ClientId);
                if (client == null)
                {
                    _logger.LogError("Unable to find client '{clientName}' to update redirect urls.", clientOpts.ClientId);
                    continue;
                }

                // The built sequences are deferred Distinct results, so they are materialized once
                // and reused for the emptiness check and the sync.
                var redirects = BuildClientRedirectUris(clientOpts).ToList();
                var postLogouts = BuildClientPostLogoutRedirectUris(clientOpts).ToList();

                // Full synchronization removes rows, so each list must be non-empty before it is
                // applied. An empty or wholly invalid configuration leaves the stored URIs as they
                // are instead of deleting them all.
                if (ShouldFullySynchronizeRedirectUris(clientOpts))
                {
                    if (redirects.Any())
                        SyncRedirectUris(client, clientOpts.ClientId, redirects);
                    else
                        _logger.LogWarning("No RedirectUri values are configured for client '{clientName}'. Skipping redirect URI synchronization to preserve existing values.", clientOpts.ClientId);

                    if (postLogouts.Any())
                        SyncPostLogoutRedirectUris(client, clientOpts.ClientId, postLogouts);
                    else
                        _logger.LogWarning("No PostLogoutRedirectUri values are configured for client '{clientName}'. Skipping post-logout redirect URI synchronization to preserve existing values.", clientOpts.ClientId);

                    // Skips the additive path below, which the sync methods already cover through
                    // their own call to the add helpers.
                    continue;
                }

                // redirect uris
                AddMissingRedirectUris(client, clientOpts.ClientId, redirects);

                // post logout redirect
                AddMissingPostLogoutRedirectUris(client, clientOpts.ClientId, postLogouts);
            }
        }

        /// <summary>
        /// Only automatedanalytics is compared, case-insensitively, so every other client takes the
        /// additive path in UpdateRedirectsAsync.
        /// </summary>
        private static bool ShouldFullySynchronizeRedirectUris(ClientOptions clientOpts)
        {
            return string.Equals(clientOpts.ClientId, "automatedanalytics", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Adds each URI that has no case-insensitive match in the client's collection. Items added
        /// earlier in the loop are already in the collection, so a repeated input URI is added
        /// once. For example, stored {A} and input [a, B, B] adds only B.
        /// </summary>
        private void AddMissingRedirectUris(Client client, string clientId, IEnumerable<string> redirectUris)
        {
            foreach (var redirectUri in redirectUris)
            {
                // The double negation reads as Any: if some stored URI equals the candidate
                // ignoring case, the candidate is skipped.
                if (!client.RedirectUris.All(x => !string.Equals(x.RedirectUri, redirectUri, StringComparison.InvariantCultureIgnoreCase)))
                {
                    _logger.LogDebug("RedirectUri '{uri}' for client '{clientName}' already exists. Skipping...", redirectUri, clientId);
                    continue;
                }

                // Both the navigation and the foreign key are set, so EF links the new row to this
                // client.
                client.RedirectUris.Add(new ClientRedirectUri()
                {
                    Client = client,
                    RedirectUri = redirectUri,
                    ClientId = client.Id
                });

                _logger.LogDebug("RedirectUri '{uri}' for client '{clientName}' added.", redirectUri, clientId);
            }
        }

        /// <summary>
        /// Post-logout counterpart of AddMissingRedirectUris, with the same case-insensitive
        /// duplicate rule applied to the PostLogoutRedirectUris collection.
        /// </summary>
        private void AddMissingPostLogoutRedirectUris(Client client, string clientId, IEnumerable<string> postLogoutUris)
        {
            foreach (var postLogoutUri in postLogoutUris)
            {
                if (!client.PostLogoutRedirectUris.All(x => !string.Equals(x.PostLogoutRedirectUri, postLogoutUri, StringComparison.InvariantCultureIgnoreCase)))
                {
                    _logger.LogDebug("PostLogoutRedirectUri '{uri}' for client '{clientName}' already exists. Skipping...", postLogoutUri, clientId);
                    continue;
                }

                client.PostLogoutRedirectUris.Add(new ClientPostLogoutRedirectUri()
                {
                    Client = client,
                    PostLogoutRedirectUri = postLogoutUri,
                    ClientId = client.Id
                });

                _logger.LogDebug("PostLogoutRedirectUri '{uri}' for client '{clientName}' added.", postLogoutUri, clientId);
            }
        }

        /// <summary>
        /// Makes the stored redirect set equal the desired set, ignoring case. It first removes
        /// rows whose URI is not desired, then adds the missing ones. For example, stored {A, B}
        /// and desired [a, C] removes B, keeps A because it matches a, and adds C.
        /// </summary>
        private void SyncRedirectUris(Client client, string clientId, IList<string> redirectUris)
        {
            var desiredUris = new HashSet<string>(redirectUris, StringComparer.InvariantCultureIgnoreCase);
            // ToList takes a snapshot so rows can be removed from the collection without changing
            // it while it is being enumerated.
            foreach (var existingRedirectUri in client.RedirectUris.Where(x => !desiredUris.Contains(x.RedirectUri)).ToList())
            {
                client.RedirectUris.Remove(existingRedirectUri);
                _logger.LogDebug("RedirectUri '{uri}' for client '{clientName}' removed.", existingRedirectUri.RedirectUri, clientId);
            }

            AddMissingRedirectUris(client, clientId, redirectUris);
        }

        /// <summary>
        /// Same removal-then-add synchronization as SyncRedirectUris, applied to post-logout URIs
        /// with a case-insensitive set.
        /// </summary>
        private void SyncPostLogoutRedirectUris(Client client, string clientId, IList<string> postLogoutUris)
        {
            var desiredUris = new HashSet<string>(postLogoutUris, StringComparer.InvariantCultureIgnoreCase);
            foreach (var existingPostLogoutRedirectUri in client.PostLogoutRedirectUris.Where(x => !desiredUris.Contains(x.PostLogoutRedirectUri)).ToList())
            {
                client.PostLogoutRedirectUris.Remove(existingPostLogoutRedirectUri);
                _logger.LogDebug("PostLogoutRedirectUri '{uri}' for client '{clientName}' removed.", existingPostLogoutRedirectUri.PostLogoutRedirectUri, clientId);
            }

            AddMissingPostLogoutRedirectUris(client, clientId, postLogoutUris);
        }

        /// <summary>
        /// Returns null when the source is blank, not absolute or not well-formed, and callers
        /// treat null as missing. Otherwise the path argument replaces the whole source path rather
        /// than being appended, while scheme, host, port and any query stay. For example, a source
        /// with path /app and path "/oauth2/callback" yields the same origin with path
        /// /oauth2/callback. A path of "/" yields the bare origin, because the trailing slash is
        /// trimmed.
        /// </summary>
        private string BuildAbsoluteRedirectUri(string source, string path = null)
        {
            if (string.IsNullOrWhiteSpace(source) || !Uri.TryCreate(source, UriKind.Absolute, out var sourceUri) || !sourceUri.IsWellFormedOriginalString())
            {
                _logger.LogError("Redirect URI source is missing or invalid ('{source}'). Skipping redirect URI generation.", source);
                return null;
            }

            var builder = new UriBuilder(sourceUri);

            // update the path if configured
            if (!string.IsNullOrWhiteSpace(path) && Uri.TryCreate(path, UriKind.Relative, out var relativePath))
            {
                builder.Path = relativePath.ToString();
            }

            // SafeUnescaped returns a readable string, and a default port is left out of the text.
            // Trimming the final slash keeps generated values comparable with configured ones that
            // lack it.
            return builder.Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped).TrimEnd('/');
        }

        /// <summary>
        /// Uses "RedirectUri" as the label; BuildConfiguredUris writes it into error logs and
        /// checks it when deciding on the extra logout page.
        /// </summary>
        private IEnumerable<string> BuildClientRedirectUris(ClientOptions clientOpts)
        {
            return BuildConfiguredUris(clientOpts, clientOpts.GetConfiguredRedirectUris(), "RedirectUri");
        }

        /// <summary>
        /// The "PostLogoutRedirectUri" label also makes BuildConfiguredUris add the logout-close
        /// page for automatedanalytics.
        /// </summary>
        private IEnumerable<string> BuildClientPostLogoutRedirectUris(ClientOptions clientOpts)
        {
            return BuildConfiguredUris(clientOpts, clientOpts.GetConfiguredPostLogoutRedirectUris(), "PostLogoutRedirectUri");
        }

        /// <summary>
        /// Keeps each configured value that parses as an absolute, well-formed URI, exactly as
        /// written; any other value is logged and dropped. For automatedanalytics each valid base
        /// also yields derived callback and silent-refresh URIs, plus a logout-close page for
        /// post-logout lists. One base therefore gives 3 redirect entries or 4 post-logout entries
        /// before de-duplication.
        /// </summary>
        private IEnumerable<string> BuildConfiguredUris(ClientOptions clientOpts, IEnumerable<string> configuredUris, string uriType)
        {
            var redirectUris = new List<string>();
            foreach (var redirectUri in configuredUris)
            {
                // IsWellFormedOriginalString rejects strings that parse but contain characters
                // that should have been escaped, so only values usable as written are stored.
                if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var redirectUriResult) || !redirectUriResult.IsWellFormedOriginalString())
                {
                    _logger.LogError("{uriType} '{uri}' for client '{clientName}' must be absolute.", uriType, redirectUri, clientOpts.ClientId);
                    continue;
                }

                redirectUris.Add(redirectUri);

                // Same case-insensitive client test as ShouldFullySynchronizeRedirectUris, so the
                // clients that get derived URIs are the same ones that are fully synchronized.
                if (string.Equals(clientOpts.ClientId, "automatedanalytics", StringComparison.InvariantCultureIgnoreCase))
                {
                    redirectUris.Add(BuildAbsoluteRedirectUri(redirectUri, "/surveyor/oauth2/callback"));
                    redirectUris.Add(BuildAbsoluteRedirectUri(redirectUri, "/surveyor/oauth2/silent-refresh"));

                    // The label is compared exactly, so only the value passed by
                    // BuildClientPostLogoutRedirectUris adds the logout page.
                    if (string.Equals(uriType, "PostLogoutRedirectUri", StringComparison.InvariantCulture))
                    {
                        redirectUris.Add(BuildAbsoluteRedirectUri(redirectUri, "/surveyor/oauth_logout_close.jsp"));
                    }
                }
            }

            // Removes repeats that differ only by case, such as a configured base that equals a
            // derived value. The result is deferred, so callers call ToList.
            return redirectUris.Distinct(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Applies the optional CM* settings from AuthenticationOptions to capacitymanagementui,
        /// and does nothing when all four are null. If any is set and the client is missing, it
        /// throws, which ends SeedDataAsync. Only scalar properties change, so no collections are
        /// loaded.
        /// </summary>
        protected async Task UpdateCapacityManagementAuthenticationAsync()
        {
            if (_authenticationOptions.CMTokenExpiration != null || _authenticationOptions.CMRefreshExpiration != null
                || _authenticationOptions.CMSlidingExpiration != null || _authenticationOptions.CMTokenType != null)
            {
                var client = await _resourceContext.Clients.FirstOrDefaultAsync(x => x.ClientId == "capacitymanagementui");
                if (client != null)
                {
                    if (_authenticationOptions.CMTokenExpiration != null)
                        client.AccessTokenLifetime = _authenticationOptions.CMTokenExpiration.Value;

                    // The expiration mode is set before the refresh lifetime, so the branch below
                    // sees the newly chosen mode rather than the stored one.
                    if (_authenticationOptions.CMSlidingExpiration != null)
                        client.RefreshTokenExpiration = (int)(_authenticationOptions.CMSlidingExpiration.Value ? TokenExpiration.Sliding : TokenExpiration.Absolute);

                    if (_authenticationOptions.CMRefreshExpiration != null)
                    {
                        // In sliding mode the absolute lifetime is raised to at least the sliding
                        // one. For example, CMRefreshExpiration 7200 with a stored absolute 3600
                        // gives sliding 7200 and absolute 7200. In absolute mode only the absolute
                        // lifetime is set.
                        if (client.RefreshTokenExpiration == (int)TokenExpiration.Sliding)
                        {
                            client.SlidingRefreshTokenLifetime = _authenticationOptions.CMRefreshExpiration.Value;
                            if (client.AbsoluteRefreshTokenLifetime < _authenticationOptions.CMRefreshExpiration.Value)
                                client.AbsoluteRefreshTokenLifetime = _authenticationOptions.CMRefreshExpiration.Value;
                        }
                        else
                        {
                            client.AbsoluteRefreshTokenLifetime = _authenticationOptions.CMRefreshExpiration.Value;
                        }
                    }

                    if (_authenticationOptions.CMTokenType != null)
                        client.AccessTokenType = (int)_authenticationOptions.CMTokenType.Value;

                    await _resourceContext.SaveChangesAsync();
                }
                else
                {
                    throw new Exception("Could not find the 'capacitymanagementui' client.");
                }
            }
        }

        /// <summary>
        /// Adds the HreApi resource, its scopes and the full-access scope, then saves so the scope
        /// rows exist before clients reference them. It grants the Hre scopes to
        /// capacitymanagementui and automatedanalytics, adds a Permission user claim to four API
        /// resources, and gives automatedanalytics two Permission client claims.
        /// </summary>
        protected async Task Seed_V2_13_Async()
        {
            // api resource
            var apiResource = Resources.HreApi;
            await AddOrUpdateApiResourceAsync(apiResource);

            // api scopes
            var scopes = ApiScopes.GetHreApiScopes().ToList();
            foreach (var scope in scopes)
            {
                await AddApiScopeAsync(scope);
            }
            var fullAccess = ApiScopes.GetFullAccessApiScope();
            await AddApiScopeAsync(fullAccess);

            await _resourceContext.SaveChangesAsync();

            // update client
            var client = await _resourceContext.Clients.Include(x => x.AllowedScopes).Include(x => x.AllowedGrantTypes).Include(x => x.RedirectUris)
                                                .FirstOrDefaultAsync(x => x.ClientId == "capacitymanagementui");
            // AddClientAllowedScopesAsync returns without change when the client is null, so a
            // missing capacitymanagementui is skipped here instead of throwing.
            await AddClientAllowedScopesAsync(client,
                scopes.Select(x => x.Name).ToArray());

            // Permissions
            var permissionResources = new[] { Resources.AdviserApi, Resources.CollectorsApi, Resources.MetricsApi, Resources.PlansApi };
            foreach (var permissionResource in permissionResources)
            {
                // Adds Permission to the in-memory definition before the sync.
                // AddOrUpdateApiResourceAsync then makes the stored user claims match this
                // definition, so claim types that are not in it are removed.
                permissionResource.UserClaims.Add("Permission");
                await AddOrUpdateApiResourceAsync(permissionResource);
            }

            // update automated analytics client
            client = await _resourceContext.Clients.Include(x => x.AllowedScopes).Include(x => x.Claims)
                                                .FirstOrDefaultAsync(x => x.ClientId == "automatedanalytics");
            await AddClientAllowedScopesAsync(client,
                scopes.Select(x => x.Name).ToArray());

            if (client != null)
            {
                // remove prefix
                client.ClientClaimsPrefix = null;

                // Each candidate is kept only when no stored claim has the same Type and Value.
                // The filter is materialized with ToList before any claim is added.
                foreach (var claim in new[]
                {
                    new ClientClaim
                    {
                        // The second claim gets no ClientId; EF fills the foreign key when it is
                        // added through the client's Claims collection.
                        Type = "Permission",
                        Value = "predictor.edit.plans",
                        ClientId = client.Id
                    },
                    new ClientClaim
                    {
                        Type = "Permission",
                        Value = "metrics.view"
                    }
                }.Where(x => !client.Claims.Any(c => c.Type == x.Type && c.Value == x.Value)).ToList())
                {
                    client.Claims.Add(claim);
                }

                await _resourceContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Adds the idp claim to openid and registers the VcmApi and TokenHandler resources and
        /// scopes. It then moves capacitymanagementui to the authorization-code flow with refresh
        /// tokens: 300-second access tokens and a 3600-second sliding refresh. Unlike the 2.25.0
        /// step, it throws when that client is missing, which stops the whole run.
        /// </summary>
        protected async Task Seed_V2_16_Async()
        {
            // update openid resource to include idp claim
            var openId = await _resourceContext.IdentityResources.Include(x => x.UserClaims)
                                                            .FirstOrDefaultAsync(x => x.Name == "openid");
            if (openId != null)
            {
                // The check by claim type keeps reruns from adding a second idp claim.
                if (openId.UserClaims.All(x => x.Type != "idp"))
                {
                    openId.UserClaims.Add(new IdentityResourceClaim
                    {
                        Type = "idp",
                        IdentityResource = openId,
                        IdentityResourceId = openId.Id
                    });
                    await _resourceContext.SaveChangesAsync();
                }
            }

            // api resource
            var apiResource = Resources.VcmApi;
            await AddOrUpdateApiResourceAsync(apiResource);

            // api scopes
            var scopes = ApiScopes.GetVcmApiScopes().ToList();
            foreach (var scope in scopes)
            {
                await AddApiScopeAsync(scope);
            }

            var tokenHandlerResource = Resources.TokenHandler;
            await AddOrUpdateApiResourceAsync(tokenHandlerResource);
            // GetTokenHandlerScopes is passed as a single ApiScope, so it registers one scope by
            // name.
            await AddApiScopeAsync(ApiScopes.GetTokenHandlerScopes());

            // update client
            var client = await _resourceContext.Clients.Include(x => x.AllowedScopes).Include(x => x.AllowedGrantTypes)
                                                .Include(x => x.RedirectUris).Include(x => x.PostLogoutRedirectUris)
                                                .FirstOrDefaultAsync(x => x.ClientId == "capacitymanagementui");
            if (client != null)
            {
                await AddClientAllowedScopesAsync(client,
                    scopes.Select(x => x.Name).ToArray());
                await AddClientAllowedScopesAsync(client, "token.handler");

                var clientOpts = _options.CapacityManagement();
                // The base is the first valid configured redirect URI, falling back to the raw
                // RedirectUri when none is configured.
                var uri = clientOpts.GetConfiguredRedirectUris().FirstOrDefault() ?? clientOpts.RedirectUri;
                var redirectUri = BuildAbsoluteRedirectUri(uri, "/oauth2/callback");
                var postLogoutUri = BuildAbsoluteRedirectUri(uri, "/");
                // Both derived URIs must exist before the stored ones are cleared, so a bad base
                // leaves the client's redirects unchanged instead of empty.
                if (!string.IsNullOrWhiteSpace(redirectUri) && !string.IsNullOrWhiteSpace(postLogoutUri))
                {
                    // Clearing replaces all earlier redirects, including /silent-refresh and
                    // /implicit/callback, with one callback and one root post-logout URI. If
                    // capacitymanagementui is in the client options, the later
                    // UpdateRedirectsAsync adds its configured URIs back beside these.
                    client.RedirectUris.Clear();
                    client.PostLogoutRedirectUris.Clear();
                    client.RedirectUris.Add(new ClientRedirectUri
                    {
                        Client = client,
                        RedirectUri = redirectUri
                    });
                    client.PostLogoutRedirectUris.Add(new ClientPostLogoutRedirectUri
                    {
                        Client = client,
                        PostLogoutRedirectUri = postLogoutUri
                    });
                }
                else
                {
                    _logger.LogWarning("Capacity Management redirect URI configuration is missing or invalid. Preserving existing redirect URIs during token handler upgrade.");
                }
                client.AllowOfflineAccess = true;

                // Lifetimes are in seconds. UpdateCapacityManagementAuthenticationAsync may
                // overwrite them later in the same run when the CM options are set.
                client.AccessTokenLifetime = 300;
                client.SlidingRefreshTokenLifetime = 3600;
                client.RefreshTokenExpiration = (int)TokenExpiration.Sliding;

                // The implicit grant row is removed and authorization_code is added only if
                // absent, so a rerun leaves one code grant.
                var implicitGrantType = client.AllowedGrantTypes.FirstOrDefault(x => x.GrantType == "implicit");
                if (implicitGrantType != null)
                {
                    client.AllowedGrantTypes.Remove(implicitGrantType);
                }

                var authorizationCodeGrantType = client.AllowedGrantTypes.FirstOrDefault(x => x.GrantType == "authorization_code");
                if (authorizationCodeGrantType == null)
                {
                    client.AllowedGrantTypes.Add(new ClientGrantType { Client = client, ClientId = client.Id, GrantType = "authorization_code" });
                }

                await _resourceContext.SaveChangesAsync();
            }
            else
            {
                throw new Exception("Could not find the 'capacitymanagementui' client.");
            }
        }

        /// <summary>
        /// Makes sure the groups identity resource exists with a groups claim. It then configures
        /// capacitymanagementui and automatedanalytics for offline access, the code flow and a
        /// 3600-second sliding refresh, and gives automatedanalytics the groups scope. Each block
        /// saves only when it changed something, and a missing client only logs a warning.
        /// </summary>
        protected async Task Seed_V2_25_Async()
        {
            // 1. Add 'groups' identity resource if not exists
            var groupsResource = await _resourceContext.IdentityResources.Include(x => x.UserClaims)
                                                        .FirstOrDefaultAsync(x => x.Name == "groups");
            // A fresh database already has this resource from Seed_V1_Async, which lists it, so
            // there the else branch only checks its claim.
            if (groupsResource == null)
            {
                // ToEntity turns the Duende model into the EF entity, including one
                // IdentityResourceClaim per listed claim type.
                _resourceContext.IdentityResources.Add(new IdentityResource
                {
                    Name = "groups",
                    DisplayName = "User group membership",
                    Description = "User's group memberships (for Surveyor SSO)",
                    UserClaims = new List<string> { "groups" },
                    Emphasize = false,
                    Required = false
                }.ToEntity());
                await _resourceContext.SaveChangesAsync();
                _logger.LogInformation("Created Identity Resource 'groups'.");
            }
            else
            {
                 // Ensure claim is there
                 if (groupsResource.UserClaims.All(x => x.Type != "groups"))
                 {
                     groupsResource.UserClaims.Add(new IdentityResourceClaim 
                     { 
                         Type = "groups", 
                         IdentityResourceId = groupsResource.Id,
                         IdentityResource = groupsResource
                     });
                     await _resourceContext.SaveChangesAsync();
                     _logger.LogInformation("Updated Identity Resource 'groups' with claim type 'groups'.");
                 }
            }

            // 2. Update CapacityPlanning Client (capacitymanagementui)
            var client = await _resourceContext.Clients.Include(x => x.AllowedScopes).Include(x => x.AllowedGrantTypes)
                                                .FirstOrDefaultAsync(x => x.ClientId == "capacitymanagementui");
            if (client != null)
            {
                // Tracks whether any property changed, so SaveChangesAsync and the success log
                // happen only when needed.
                bool updated = false;
                if (!client.AllowOfflineAccess)
                {
                    client.AllowOfflineAccess = true;
                    updated = true;
                    _logger.LogInformation("Enabled AllowOfflineAccess for client 'capacitymanagementui'.");
                }

                // Adding offline_access to AllowedScopes goes with AllowOfflineAccess above; both
                // are set so refresh tokens can be requested.
                var offlineScope = client.AllowedScopes.FirstOrDefault(x => x.Scope == "offline_access");
                if (offlineScope == null)
                {
                    client.AllowedScopes.Add(new ClientScope { Client = client, ClientId = client.Id, Scope = "offline_access" });
                    updated = true;
                    _logger.LogInformation("Added offline_access scope to client 'capacitymanagementui'.");
                }

                var implicitGrant = client.AllowedGrantTypes.FirstOrDefault(x => x.GrantType == "implicit");
                if (implicitGrant != null)
                {
                    client.AllowedGrantTypes.Remove(implicitGrant);
                    updated = true;
                    _logger.LogInformation("Removed Implicit grant type from client 'capacitymanagementui'.");
                }

                var authCodeGrant = client.AllowedGrantTypes.FirstOrDefault(x => x.GrantType == "authorization_code");
                if (authCodeGrant == null)
                {
                    client.AllowedGrantTypes.Add(new ClientGrantType { Client = client, ClientId = client.Id, GrantType = "authorization_code" });
                    updated = true;
                    _logger.LogInformation("Added Authorization Code grant type to client 'capacitymanagementui'.");
                }
                
                // TokenExpiration is stored as an int, so the comparison casts the enum to match.
                if (client.RefreshTokenExpiration != (int)TokenExpiration.Sliding)
                {
                    client.RefreshTokenExpiration = (int)TokenExpiration.Sliding;
                    updated = true;
                    _logger.LogInformation("Set refresh token expiration to Sliding for client 'capacitymanagementui'.");
                }

                // Ensure sliding refresh token lifetime is 3600 (1 hour)
                if (client.SlidingRefreshTokenLifetime != 3600)
                {
                     client.SlidingRefreshTokenLifetime = 3600;
                     updated = true;
                     _logger.LogInformation("Set sliding refresh token lifetime to 1 hour for client 'capacitymanagementui'.");
                }

                if (updated)
                {
                    await _resourceContext.SaveChangesAsync();
                    _logger.LogInformation("Successfully updated client 'capacitymanagementui' to support refresh tokens.");
                }
                else
                {
                    _logger.LogDebug("Client 'capacitymanagementui' already configured correctly for refresh tokens.");
                }
            }
            else
            {
                _logger.LogWarning("Client 'capacitymanagementui' not found. Cannot configure refresh token support.");
            }

            // 3. Update Surveyor Client (automatedanalytics)
            var surveyorClient = await _resourceContext.Clients.Include(x => x.AllowedScopes).Include(x => x.AllowedGrantTypes)
                                                .FirstOrDefaultAsync(x => x.ClientId == "automatedanalytics");
            if (surveyorClient != null)
            {
                bool updated = false;
                if (!surveyorClient.AllowOfflineAccess)
                {
                    surveyorClient.AllowOfflineAccess = true;
                    updated = true;
                    _logger.LogInformation("Enabled AllowOfflineAccess for client 'automatedanalytics'.");
                }

                var offlineScope = surveyorClient.AllowedScopes.FirstOrDefault(x => x.Scope == "offline_access");
                if (offlineScope == null)
                {
                    surveyorClient.AllowedScopes.Add(new ClientScope { Client = surveyorClient, ClientId = surveyorClient.Id, Scope = "offline_access" });
                    updated = true;
                    _logger.LogInformation("Added offline_access scope to client 'automatedanalytics'.");
                }

                // Ensure Standard Auth Code Flow
                var authCodeGrant = surveyorClient.AllowedGrantTypes.FirstOrDefault(x => x.GrantType == "authorization_code");
                if (authCodeGrant == null)
                {
                    surveyorClient.AllowedGrantTypes.Add(new ClientGrantType { Client = surveyorClient, ClientId = surveyorClient.Id, GrantType = "authorization_code" });
                    updated = true;
                    _logger.LogInformation("Added Authorization Code grant type to client 'automatedanalytics'.");
                }

                // Ensure NO Hybrid Flow (which includes id_token)
                var hybridGrant = surveyorClient.AllowedGrantTypes.FirstOrDefault(x => x.GrantType == "hybrid");
                if (hybridGrant != null)
                {
                    surveyorClient.AllowedGrantTypes.Remove(hybridGrant);
                    updated = true;
                    _logger.LogInformation("Removed Hybrid grant type from client 'automatedanalytics'.");
                }
                
                // Ensure NO Implicit Flow (revert to standard)
                var implicitGrant = surveyorClient.AllowedGrantTypes.FirstOrDefault(x => x.GrantType == "implicit");
                if (implicitGrant != null)
                {
                    surveyorClient.AllowedGrantTypes.Remove(implicitGrant);
                    updated = true;
                    _logger.LogInformation("Removed Implicit grant type from client 'automatedanalytics'.");
                }

                if (surveyorClient.RefreshTokenExpiration != (int)TokenExpiration.Sliding)
                {
                    surveyorClient.RefreshTokenExpiration = (int)TokenExpiration.Sliding;
                    updated = true;
                    _logger.LogInformation("Set refresh token expiration to Sliding for client 'automatedanalytics'.");
                }

                if (surveyorClient.SlidingRefreshTokenLifetime != 3600)
                {
                     surveyorClient.SlidingRefreshTokenLifetime = 3600;
                     updated = true;
                     _logger.LogInformation("Set sliding refresh token lifetime to 1 hour for client 'automatedanalytics'.");
                }

                // Add 'groups' scope
                if (surveyorClient.AllowedScopes.All(x => x.Scope != "groups"))
                {
                    surveyorClient.AllowedScopes.Add(new ClientScope { Client = surveyorClient, ClientId = surveyorClient.Id, Scope = "groups" });
                    updated = true;
                    _logger.LogInformation("Added 'groups' scope to client 'automatedanalytics'.");
                }

                if (updated)
                {
                    await _resourceContext.SaveChangesAsync();
                    _logger.LogInformation("Successfully updated client 'automatedanalytics' for Surveyor SSO.");
                }
                else
                {
                    _logger.LogDebug("Client 'automatedanalytics' already configured correctly for Surveyor SSO.");
                }
            }
            else
            {
                 _logger.LogWarning("Client 'automatedanalytics' not found. Cannot configure Surveyor SSO support.");
            }
        }

        /// <summary>
        /// Keeps devopstest present only in the environment named Testing. It is created when
        /// missing there and deleted when found anywhere else; in the other two cases nothing
        /// happens. Any exception is logged and swallowed, so a failure here does not stop seeding.
        /// </summary>
        private async Task AddOrUpdateDevOpsClientAsync()
        {
            // testing only
            try
            {
                var existingClient = await _resourceContext.Clients.FirstOrDefaultAsync(x => x.ClientId == "devopstest");
                if (existingClient == null && _environment.IsEnvironment("Testing"))
                {
                    // Client-credentials only. Sha256() hashes the secret text, so only the hash
                    // is stored in the entity.
                    var client = new ClientModel
                    {
                        ClientId = "devopstest",
                        ClientName = "Dev Ops Tests",

                        AllowAccessTokensViaBrowser = false,
                        AllowRememberConsent = true,
                        AlwaysSendClientClaims = true,
                        IncludeJwtId = true,
                        RequireConsent = false,
                        AllowedGrantTypes = GrantTypes.ClientCredentials,
                        ClientSecrets = new List<Secret>
                        {
                            new Secret("<devopstest-client-secret>".Sha256())
                        },
                        AllowedScopes = new List<string>
                        {
                            "openid",
                            "profile",
                            "collectorsapi.read_access",
                            "authapi.read_access",
                            "authapi.full_access",
                            "metricsapi.read_access",
                            "capacityplansapi.read_access",
                            "hreapi.read_access"
                        },
                        Claims = new List<ClientClaimModel>()
                        {
                            new ClientClaimModel("Permission", "metrics.view"),
                            new ClientClaimModel("Permission", "hre.view"),
                            new ClientClaimModel("Permission", "predictor.view.plans"),
                            new ClientClaimModel("Permission", "predictor.edit.plans"),
                            new ClientClaimModel("Permission", "predictor.edit.datasource"),
                            new ClientClaimModel("Permission", "predictor.view.datasource"),
                            new ClientClaimModel("Permission", "monitor.view.systems"),
                        }
                    };

                    _resourceContext.Clients.Add(client.ToEntity());

                    // SaveChangesAsync counts every row written by the shared context, including
                    // changes left pending by earlier steps, so a non-zero count does not prove
                    // this client alone was stored.
                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully created client {client.ClientName}.");
                    else
                        _logger.LogError($"Unable to create client {client.ClientName}.");
                }
                else if (existingClient != null && !_environment.IsEnvironment("Testing"))
                {
                    // remove the client outside the testing environment
                    _resourceContext.Clients.Remove(existingClient);

                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully removed client {existingClient.ClientName}.");
                    else
                        _logger.LogError($"Unable to remove client {existingClient.ClientName}.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Unable to update client 'devopstest'.", ex);
            }
        }

        /// <summary>
        /// Adds each named scope the client lacks, compared exactly, and saves only when at least
        /// one was added. A null client is ignored. The check runs against the live collection, so
        /// a repeated name is added once; for example, ["a", "a"] on an empty list adds a single a.
        /// The client must be loaded with AllowedScopes included, or stored scopes would not be
        /// seen.
        /// </summary>
        private async Task AddClientAllowedScopesAsync(Client client, params string[] scopes)
        {
            if (client == null) return;

            bool update = false;
            foreach (var scope in scopes.Where(scope => client.AllowedScopes.All(x => x.Scope != scope)))
            {
                update = true;
                // Only Scope is set; EF fills the owning client through the AllowedScopes
                // collection.
                client.AllowedScopes.Add(new ClientScope() { Scope = scope });
            }

            if (update)
            {
                if (await _resourceContext.SaveChangesAsync() > 0)
                    _logger.LogInformation($"Successfully updated client '{client.ClientName}' scopes.");
                else
                    _logger.LogError($"Unable to update client '{client.ClientName}' scopes.");
            }
        }

        /// <summary>
        /// Registers the scopes of the auth, adviser, plans, metrics and collectors APIs. Each is
        /// added only if no scope with that name exists, and stored scopes are not changed.
        /// </summary>
        protected async Task Seed_V2_10_Async()
        {
            // permissions
            var authScopes = ApiScopes.GetAuthApiScopes();
            foreach (var authScope in authScopes) { await AddApiScopeAsync(authScope); }

            var adviserScopes = ApiScopes.GetAdviserApiScopes();
            foreach (var adviserScope in adviserScopes) { await AddApiScopeAsync(adviserScope); }

            var plansScopes = ApiScopes.GetPlansApiScopes();
            foreach (var plansScope in plansScopes) { await AddApiScopeAsync(plansScope); }

            var metricsScopes = ApiScopes.GetMetricsApiScopes();
            foreach (var metricsScope in metricsScopes) { await AddApiScopeAsync(metricsScope); }

            var collectorsScopes = ApiScopes.GetCollectorsApiScopes();
            foreach (var collectorsScope in collectorsScopes) { await AddApiScopeAsync(collectorsScope); }
        }

        /// <summary>
        /// Creates or updates automatedanalytics, then adds the /implicit/callback redirect to
        /// capacitymanagementui and sets its access token lifetime to 28800 seconds (8 hours). It
        /// does not save; a later save in the run writes these changes.
        /// </summary>
        protected async Task Seed_V2_7_Async()
        {
            await AddAutomatedAnalyticsAsync();

            var client = await _resourceContext.Clients.Include(x => x.RedirectUris)
                                                .FirstOrDefaultAsync(x => x.ClientId == "capacitymanagementui");
            if (client != null)
            {
                var clientOpts = _options.CapacityManagement();
                var uri = clientOpts.GetConfiguredRedirectUris().FirstOrDefault() ?? clientOpts.RedirectUri;
                var redirect = BuildAbsoluteRedirectUri(uri, "/implicit/callback");
                // Any stored redirect ending in /implicit/callback counts as present, whatever its
                // host, so reruns do not add another.
                if (!string.IsNullOrWhiteSpace(redirect) && !client.RedirectUris.Any(x => x.RedirectUri.EndsWith("/implicit/callback")))
                {
                    client.RedirectUris.Add(new ClientRedirectUri
                    {
                        Client = client,
                        RedirectUri = redirect
                    });
                }

                client.AlwaysIncludeUserClaimsInIdToken = true;
                client.AccessTokenLifetime = 28800;
            }
        }

        /// <summary>
        /// Adds the role and permissions identity resources and grants them to
        /// capacitymanagementui. It adds Permission to the AuthApi user claims and gives storm a
        /// license.edit Permission claim. FirstAsync throws InvalidOperationException when
        /// capacitymanagementui or storm is missing, which ends SeedDataAsync.
        /// </summary>
        protected async Task Seed_V2_5_Async()
        {
            var resources = new[] {
                new IdentityResource
                { 
                    Description = "User role information", 
                    DisplayName = "Role", 
                    Emphasize = false, 
                    Name = "role", 
                    UserClaims = new List<string> { "role" }
                },
                new IdentityResource
                {
                    Description = "User permissions",
                    DisplayName = "Permissions",
                    Emphasize = false,
                    Name = "permissions",
                    UserClaims = new List<string>{ "Permission" }
                }
            };

            foreach (var resource in resources)
            {
                // A synchronous query checks by name, so an existing resource is left as stored
                // and not updated.
                if (_resourceContext.IdentityResources.FirstOrDefault(x => x.Name == resource.Name) == null)
                {
                    _resourceContext.IdentityResources.Add(resource.ToEntity());

                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully created Identity Resource '{resource.Name}'.");
                    else
                        _logger.LogError($"Unable to create Identity Resource '{resource.Name}'.");
                }
            }

            var client = await _resourceContext.Clients.Include(x => x.AllowedScopes)
                                                .FirstAsync(x => x.ClientId == "capacitymanagementui");
            bool update = false;
            if (!client.AllowedScopes.Any(x => x.Scope == "permissions"))
            {
                client.AllowedScopes.Add(new ClientScope() { Scope = "permissions" });
                update = true;
            }

            if (!client.AllowedScopes.Any(x => x.Scope == "role"))
            {
                client.AllowedScopes.Add(new ClientScope() { Scope = "role" });
                update = true;
            }

            if (update)
            {
                if (await _resourceContext.SaveChangesAsync() > 0)
                    _logger.LogInformation("Successfully updated client 'capacitymanagementui' scopes.");
                else
                    _logger.LogError("Unable to update client 'capacitymanagementui' scopes.");
            }

            var authResource = Resources.AuthApi;
            authResource.UserClaims.Add("Permission");
            await AddOrUpdateApiResourceAsync(authResource);

            var stormClient = await _resourceContext.Clients.Include(x => x.Claims).FirstAsync(x => x.ClientId == "storm");
            // The prefix is cleared even when storm already has claims. In that case this method
            // does not save, and a later save in the run writes the change.
            stormClient.ClientClaimsPrefix = null;

            // A claim is added only when storm has no claims at all, so any existing claim,
            // whatever its type, blocks this one.
            if (!stormClient.Claims.Any())
            {
                stormClient.Claims.Add(new ClientClaim()
                {
                    Type = "Permission",
                    Value = "license.edit"
                });

                if (await _resourceContext.SaveChangesAsync() > 0)
                    _logger.LogInformation("Successfully updated client 'storm'.");
                else
                    _logger.LogError("Unable to update client 'storm'.");
            }
        }

        /// <summary>
        /// Adds a /silent-refresh redirect built from the capacitymanagementui base URI and sets a
        /// 300-second identity token lifetime. Both happen only when that redirect is added.
        /// Nothing is saved here; a later save in the run writes it.
        /// </summary>
        protected async Task Seed_V2_Async()
        {
            var client = await _resourceContext.Clients.Include(x => x.RedirectUris)
                                                .FirstOrDefaultAsync(x => x.ClientId == "capacitymanagementui");
            if (client != null)
            {
                var clientOpts = _options.CapacityManagement();
                var uri = clientOpts.GetConfiguredRedirectUris().FirstOrDefault() ?? clientOpts.RedirectUri;
                var redirect = BuildAbsoluteRedirectUri(uri, "/silent-refresh");
                // Any stored redirect ending in /silent-refresh counts as present, so the lifetime
                // is not reset on reruns.
                if (!string.IsNullOrWhiteSpace(redirect) && !client.RedirectUris.Any(x => x.RedirectUri.EndsWith("/silent-refresh")))
                {
                    client.RedirectUris.Add(new ClientRedirectUri
                    {
                        Client = client,
                        RedirectUri = redirect
                    });
                    client.IdentityTokenLifetime = 300;
                }
            }
        }
        #endregion

        #region << Data seeders >>
        /// <summary>
        /// Seeds the initial data: the standard openid, profile, address, email and phone identity
        /// resources plus groups, and five API resources. It then creates or updates
        /// capacitymanagementui and storm. Each resource is added only if its name is absent and is
        /// saved one at a time, so one failed save does not block the rest.
        /// </summary>
        protected async Task Seed_V1_Async()
        {
            // identity resources
            var identityResources = new IdentityResource[]
            {
                new IdentityResources.OpenId(),
                new IdentityResources.Profile(),
                new IdentityResources.Address(),
                new IdentityResources.Email(),
                new IdentityResources.Phone(),
                new IdentityResource
                {
                    Name = "groups",
                    DisplayName = "User group membership",
                    Description = "User's group memberships (for Surveyor SSO)",
                    UserClaims = new List<string> { "groups" },
                    Emphasize = false,
                    Required = false
                }
            };

            foreach (var resource in identityResources)
            {
                if (_resourceContext.IdentityResources.FirstOrDefault(x => x.Name == resource.Name) == null)
                {
                    _resourceContext.IdentityResources.Add(resource.ToEntity());

                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully created Identity Resource '{resource.Name}'.");
                    else
                        _logger.LogError($"Unable to create Identity Resource '{resource.Name}'.");
                }
            }

            // api resources
            var apiResources = new[] { Resources.AuthApi, Resources.AdviserApi, Resources.PlansApi, Resources.MetricsApi, Resources.CollectorsApi };
            foreach (var resource in apiResources)
            {
                // Existing API resources are skipped as they are; only AddOrUpdateApiResourceAsync
                // brings their claims in line with the definition.
                if (_resourceContext.ApiResources.FirstOrDefault(x => x.Name == resource.Name) == null)
                {
                    _resourceContext.ApiResources.Add(resource.ToEntity());

                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully created Api Resource '{resource.Name}'.");
                    else
                        _logger.LogError($"Unable to create Api Resource '{resource.Name}'.");
                }
            }

            await AddOrUpdateCapacityManagementAsync();
            await AddOrUpdateStormAsync();
        }

        /// <summary>
        /// Creates capacitymanagementui with the implicit and client-credentials grants, using the
        /// same URI list for redirect and post-logout. For an existing client it replaces a stored
        /// set only when some configured URI is missing from it. Exceptions are logged and
        /// swallowed.
        /// </summary>
        private async Task AddOrUpdateCapacityManagementAsync()
        {
            try
            {
                var userManagement = await _resourceContext.Clients.Include(x => x.RedirectUris)
                                                            .Include(x => x.PostLogoutRedirectUris)
                                                            .FirstOrDefaultAsync(x => x.ClientId == "capacitymanagementui");
                var clientOpts = _options.CapacityManagement();
                // Configured URIs are used as written; RedirectUri is the fallback only when the
                // list is empty. Unlike BuildConfiguredUris, no absolute-URI check is applied
                // here.
                var redirectUris = clientOpts.GetConfiguredRedirectUris().ToList();
                if (!redirectUris.Any() && !string.IsNullOrWhiteSpace(clientOpts.RedirectUri))
                    redirectUris.Add(clientOpts.RedirectUri);

                if (userManagement == null)
                {
                    var client = new ClientModel
                    {
                        ClientId = "capacitymanagementui",
                        ClientName = "Vityl Capacity Management Interface",

                        AllowAccessTokensViaBrowser = true,
                        AllowRememberConsent = true,
                        AlwaysSendClientClaims = true,
                        IncludeJwtId = true,
                        RequireConsent = false,
                        AllowedGrantTypes = GrantTypes.ImplicitAndClientCredentials,
                        RedirectUris = redirectUris,

                        IdentityTokenLifetime = 3600,

                        PostLogoutRedirectUris = redirectUris,

                        ClientSecrets = new List<Secret>
                        {
                            new Secret("<capacitymanagementui-client-secret>".Sha256())
                        },
                        AllowedScopes = new List<string>
                        {
                            "openid",
                            "profile",
                            "authapi.read_access",
                            "authapi.full_access",
                            "capacityplansapi.read_access",
                            "metricsapi.read_access",
                            "collectorsapi.read_access"
                        }
                    };

                    await _resourceContext.Clients.AddAsync(client.ToEntity());

                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully created client {client.ClientName}.");
                    else
                        _logger.LogError($"Unable to create client {client.ClientName}.");
                }
                else
                {
                    _logger.LogDebug("Client 'capacitymanagementui' already exists.  Updating...");

                    // protect me jesus, but only update if we have a different set of redirect uris
                    bool update = false;
                    // Replacement happens only when a configured URI has no exact match. For
                    // example, stored {A, B} with configured {A} changes nothing, while configured
                    // {A, C} replaces the set with {A, C} and drops B. An empty configured list
                    // never triggers it.
                    if (redirectUris.Any(x => userManagement.RedirectUris.All(r => x != r.RedirectUri)))
                    {
                        update = true;

                        // The stored set is cleared and refilled, so it ends up exactly equal to
                        // the configured list.
                        userManagement.RedirectUris.Clear();
                        foreach (var uri in redirectUris)
                        {
                            userManagement.RedirectUris.Add(new ClientRedirectUri()
                            {
                                ClientId = userManagement.Id,
                                RedirectUri = uri
                            });
                        }
                    }

                    if (redirectUris.Any(x => userManagement.PostLogoutRedirectUris.All(r => x != r.PostLogoutRedirectUri)))
                    {
                        update = true;

                        userManagement.PostLogoutRedirectUris.Clear();
                        foreach (var uri in redirectUris)
                        {
                            userManagement.PostLogoutRedirectUris.Add(new ClientPostLogoutRedirectUri()
                            {
                                ClientId = userManagement.Id,
                                PostLogoutRedirectUri = uri
                            });
                        }
                    }

                    if (update)
                    {
                        await _resourceContext.SaveChangesAsync();
                        _logger.LogInformation("Client 'capacitymanagementui' updated.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Unable to create client 'capacitymanagementui'.", ex);
            }
        }

        /// <summary>
        /// Creates storm with client-credentials access only when it is missing; an existing storm
        /// is not modified here. Exceptions are logged and swallowed.
        /// </summary>
        private async Task AddOrUpdateStormAsync()
        {
            try
            {
                var existingClient = await _resourceContext.Clients.FirstOrDefaultAsync(x => x.ClientId == "storm");
                if (existingClient == null)
                {
                    var client = new ClientModel
                    {
                        ClientId = "storm",
                        ClientName = "Storm",

                        AllowAccessTokensViaBrowser = false,
                        AllowRememberConsent = true,
                        AlwaysSendClientClaims = true,
                        IncludeJwtId = true,
                        RequireConsent = false,
                        AllowedGrantTypes = GrantTypes.ClientCredentials,
                        ClientSecrets = new List<Secret>
                    {
                        new Secret("<storm-client-secret>".Sha256())
                    },
                        AllowedScopes = new List<string>
                    {
                        "openid",
                        "profile",
                        "collectorsapi.read_access",
                        "authapi.read_access"
                    }
                    };

                    await _resourceContext.Clients.AddAsync(client.ToEntity());

                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully created client {client.ClientName}.");
                    else
                        _logger.LogError($"Unable to create client {client.ClientName}.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Unable to create client 'storm'.", ex);
            }
        }

        /// <summary>
        /// Reconciles the 'swagger' client on every run. Its URI list is the configured base passed
        /// through GetRelativeRedirectUri plus two fixed localhost entries. It is enabled outside
        /// Production and disabled in Production. Stored redirects are replaced when any listed URI
        /// is missing, and the Hre scopes plus capacitymanagement.full_access are granted. Any
        /// exception, including one from the options lookup, is logged and swallowed.
        /// </summary>
        private async Task AddOrUpdateSwaggerAsync()
        {
            try
            {
                var swagger = await _resourceContext.Clients.Include(x => x.RedirectUris).Include(x => x.PostLogoutRedirectUris)
                                                            .Include(x => x.AllowedScopes)
                                                            .FirstOrDefaultAsync(x => x.ClientId == "swagger");
                // Distinct uses exact comparison here, so only identical strings are merged.
                var redirectUris = new[] {
                    _options.GetClient("swagger").RedirectUri.GetRelativeRedirectUri("/api/docs/oauth2-redirect.html"),
                    "https://localhost:3702/api/docs/oauth2-redirect.html",
                    "http://localhost:3706/api/docs/oauth2-redirect.html" }.Distinct().ToList();
                if (swagger == null)
                {
                    var client = new ClientModel
                    {
                        ClientId = "swagger",
                        ClientName = "Swagger Api Interface",

                        AllowAccessTokensViaBrowser = true,
                        AllowRememberConsent = true,
                        AlwaysSendClientClaims = false,
                        IncludeJwtId = true,
                        RequireConsent = false,
                        AllowedGrantTypes = GrantTypes.ImplicitAndClientCredentials,
                        RedirectUris = redirectUris,

                        Enabled = !_environment.IsProduction(),

                        PostLogoutRedirectUris = redirectUris,

                        ClientSecrets = new List<Secret>
                    {
                        new Secret("<swagger-client-secret>".Sha256())
                    },
                        AllowedScopes = new List<string>
                    {
                        "openid",
                        "profile",
                        "authapi.read_access",
                        "authapi.full_access",
                        "capacityplansapi.read_access",
                        "metricsapi.read_access",
                        "collectorsapi.read_access",
                        "hreapi.read_access",
                        "capacitymanagement.full_access"
                    }
                    };

                    await _resourceContext.Clients.AddAsync(client.ToEntity());

                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully created client {client.ClientName}.");
                    else
                        _logger.LogError($"Unable to create client {client.ClientName}.");
                }
                else
                {
                    _logger.LogDebug("Client 'swagger' already exists.  Updating...");

                    // protect me jesus, but only update if we have a different set of redirect uris
                    bool update = false;
                    // Enabled equal to IsProduction means the flag is wrong for this environment.
                    // For example, in Production a stored true matches IsProduction() and is set
                    // to false.
                    if (swagger.Enabled == _environment.IsProduction())
                    {
                        update = true;
                        swagger.Enabled = !_environment.IsProduction();
                    }

                    // Same replace-when-missing rule as capacitymanagementui: extra stored URIs
                    // alone do not trigger a rewrite.
                    if (redirectUris.Any(x => swagger.RedirectUris.All(r => x != r.RedirectUri)))
                    {
                        update = true;

                        swagger.RedirectUris.Clear();
                        foreach (var uri in redirectUris)
                        {
                            swagger.RedirectUris.Add(new ClientRedirectUri()
                            {
                                ClientId = swagger.Id,
                                RedirectUri = uri
                            });
                        }
                    }

                    if (redirectUris.Any(x => swagger.PostLogoutRedirectUris.All(r => x != r.PostLogoutRedirectUri)))
                    {
                        update = true;

                        swagger.PostLogoutRedirectUris.Clear();
                        foreach (var uri in redirectUris)
                        {
                            swagger.PostLogoutRedirectUris.Add(new ClientPostLogoutRedirectUri()
                            {
                                ClientId = swagger.Id,
                                PostLogoutRedirectUri = uri
                            });
                        }
                    }

                    if (update)
                    {
                        await _resourceContext.SaveChangesAsync();
                        _logger.LogInformation("Client 'swagger' updated.");
                    }


                    // Runs only for an existing client, since a newly created one already lists
                    // hreapi.read_access and capacitymanagement.full_access. Union also removes a
                    // repeated name.
                    var hreScopes = ApiScopes.GetHreApiScopes().ToList();
                    await AddClientAllowedScopesAsync(swagger, hreScopes.Select(x => x.Name).Union(new[] { "capacitymanagement.full_access" }).ToArray());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Unable to create client 'swagger'.", ex);
            }
        }

        /// <summary>
        /// Creates automatedanalytics with code and client-credentials grants, offline access and a
        /// 3600-second sliding refresh. It refuses when no valid redirect URIs are configured. For
        /// an existing client it adds the groups and offline_access scopes and sets sliding expiry
        /// to 3600 seconds. It is called only from Seed_V2_7_Async, and exceptions are logged and
        /// swallowed.
        /// </summary>
        private async Task AddAutomatedAnalyticsAsync()
        {
            try
            {
                var clientOpts = _options.GetClient("automatedanalytics");
                var analytics = await _resourceContext.Clients.Include(x => x.RedirectUris)
                                                            .Include(x => x.PostLogoutRedirectUris)
                                                            .Include(x => x.AllowedScopes)
                                                            .FirstOrDefaultAsync(x => x.ClientId == "automatedanalytics");

                if (analytics == null)
                {
                    var redirectUris = BuildClientRedirectUris(clientOpts).ToList();
                    // Returning early leaves the client absent, so later steps that look it up
                    // find nothing and log, skip or pass a null client.
                    if (!redirectUris.Any())
                    {
                        _logger.LogError("No RedirectUri values are configured for client '{clientName}'. Refusing to seed a new client with generated fallback values.", "automatedanalytics");
                        return;
                    }

                    var postLogoutUris = BuildClientPostLogoutRedirectUris(clientOpts).ToList();
                    if (!postLogoutUris.Any())
                    {
                        _logger.LogWarning("No PostLogoutRedirectUri values are configured for client '{clientName}'. Using redirect URIs for post-logout redirect seeding.", "automatedanalytics");
                        // When no post-logout URIs are configured, it falls back to a separate
                        // copy of the redirect list, so the two lists can differ later.
                        postLogoutUris = redirectUris.ToList();
                    }

                    var client = new ClientModel
                    {
                        ClientId = "automatedanalytics",
                        ClientName = "Vityl Automated Analytics Interface",
                        AllowAccessTokensViaBrowser = true,
                        AllowRememberConsent = true,
                        AlwaysSendClientClaims = true,
                        AlwaysIncludeUserClaimsInIdToken = true,
                        IncludeJwtId = true,
                        AllowOfflineAccess = true,
                        RequireConsent = false,
                        AllowedGrantTypes = GrantTypes.CodeAndClientCredentials,
                        RedirectUris = redirectUris,
                        IdentityTokenLifetime = 300,
                        RefreshTokenExpiration = TokenExpiration.Sliding,
                        SlidingRefreshTokenLifetime = 3600,
                        
                        PostLogoutRedirectUris = postLogoutUris,

                        ClientSecrets = new List<Secret>
                        {
                            new Secret("<automatedanalytics-client-secret>".Sha256())
                        },
                        AllowedScopes = new List<string>
                        {
                            "openid",
                            "profile",
                            "offline_access",
                            "groups",
                            "authapi.read_access",
                            "authapi.full_access",
                            "capacityplansapi.read_access",
                            "metricsapi.read_access",
                            "collectorsapi.read_access",
                            "permissions",
                            "role"
                        }
                    };

                    await _resourceContext.Clients.AddAsync(client.ToEntity());

                    if (await _resourceContext.SaveChangesAsync() > 0)
                        _logger.LogInformation($"Successfully created client {client.ClientName}.");
                    else
                        _logger.LogError($"Unable to create client {client.ClientName}.");
                }
                else
                {
                    // Ensure groups scope
                    bool update = false;
                    // Each property is checked on its own, so only the missing parts are added and
                    // the save runs only when something changed.
                    if (analytics.AllowedScopes.All(x => x.Scope != "groups"))
                    {
                        analytics.AllowedScopes.Add(new ClientScope { Client = analytics, ClientId = analytics.Id, Scope = "groups" });
                        update = true;
                        _logger.LogInformation("Added 'groups' scope to existing AutomatedAnalytics client.");
                    }

                    if (!analytics.AllowOfflineAccess)
                    {
                        analytics.AllowOfflineAccess = true;
                        update = true;
                        _logger.LogInformation("Enabled AllowOfflineAccess for existing 'automatedanalytics' client.");
                    }

                    if (analytics.AllowedScopes.All(x => x.Scope != "offline_access"))
                    {
                        analytics.AllowedScopes.Add(new ClientScope { Client = analytics, ClientId = analytics.Id, Scope = "offline_access" });
                        update = true;
                        _logger.LogInformation("Added offline_access scope to existing 'automatedanalytics' client.");
                    }

                    if (analytics.RefreshTokenExpiration != (int)TokenExpiration.Sliding)
                    {
                        analytics.RefreshTokenExpiration = (int)TokenExpiration.Sliding;
                        update = true;
                        _logger.LogInformation("Set refresh token expiration to Sliding for existing 'automatedanalytics' client.");
                    }

                    if (analytics.SlidingRefreshTokenLifetime != 3600)
                    {
                        analytics.SlidingRefreshTokenLifetime = 3600;
                        update = true;
                        _logger.LogInformation("Set sliding refresh token lifetime to 1 hour for existing 'automatedanalytics' client.");
                    }

                    if (update) await _resourceContext.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Unable to create client 'automatedanalytics'.", ex);
            }
        }

        /// <summary>
        /// Adds the scope when no stored scope has that name and saves at once. An existing scope
        /// is left unchanged, so definition changes are not written.
        /// </summary>
        private async Task AddApiScopeAsync(ApiScope apiScope)
        {
            if (_resourceContext.ApiScopes.FirstOrDefault(x => x.Name == apiScope.Name) == null)
            {
                _resourceContext.ApiScopes.Add(apiScope.ToEntity());

                if (await _resourceContext.SaveChangesAsync() > 0)
                    _logger.LogInformation($"Successfully created Api Scope '{apiScope.Name}'.");
                else
                    _logger.LogError($"Unable to create Api Scope '{apiScope.Name}'.");
            }
        }

        /// <summary>
        /// Creates the resource when its name is absent. Otherwise it makes the stored user claim
        /// types equal the definition's: missing types are added and stored types absent from the
        /// definition are removed. Other properties of an existing resource, such as its scopes,
        /// are not updated.
        /// </summary>
        private async Task AddOrUpdateApiResourceAsync(ApiResource apiResource)
        {
            var existing = await _resourceContext.ApiResources.Include(x => x.UserClaims).FirstOrDefaultAsync(x => x.Name == apiResource.Name);
            if (existing == null)
            {
                await _resourceContext.ApiResources.AddAsync(apiResource.ToEntity());

                if (await _resourceContext.SaveChangesAsync() > 0)
                    _logger.LogInformation($"Successfully created Api Resource '{apiResource.Name}'.");
                else
                    _logger.LogError($"Unable to create Api Resource '{apiResource.Name}'.");
            }
            else
            {
                // ToEntity builds new claim entities from the definition, and those new instances
                // are the ones added below.
                var userClaims = apiResource.ToEntity().UserClaims;
                // Claims are matched by Type. For example, a definition {role, Permission} against
                // stored {role, name} removes name and adds Permission.
                var claimsToAdd = userClaims.Where(x => !existing.UserClaims.Any(e => e.Type == x.Type && e.ApiResource.Name == apiResource.Name)).ToList();
                var claimsToRemove = existing.UserClaims.Where(e => !userClaims.Any(x => e.Type == x.Type && e.ApiResource.Name == apiResource.Name)).ToList();

                foreach (var remove in claimsToRemove)
                {
                    existing.UserClaims.Remove(remove);
                    _logger.LogDebug($"Removed user claim '{remove.Type}' from Api Resource '{apiResource.Name}'.");
                }

                existing.UserClaims.AddRange(claimsToAdd);

                // When nothing was added or removed, a zero count is expected, so it still logs
                // success instead of an error.
                if (await _resourceContext.SaveChangesAsync() > 0 || (!claimsToAdd.Any() && !claimsToRemove.Any()))
                    _logger.LogInformation($"Successfully updated Api Resource '{apiResource.Name}'.");
                else
                    _logger.LogError($"Unable to update Api Resource '{apiResource.Name}'.");
            }
        }
        #endregion
    }
}
