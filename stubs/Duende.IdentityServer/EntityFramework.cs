// Stand-in for Duende.IdentityServer.EntityFramework (not served): the configuration and grant
// stores on EF Core, their entities and the mappers between entities and models.
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.Stores;
using Microsoft.EntityFrameworkCore;
using Models = Duende.IdentityServer.Models;

namespace Duende.IdentityServer.EntityFramework.Entities
{
    /// <summary>
    /// This has only part of Duende's client columns. Settings such as
    /// UpdateAccessTokenClaimsOnRefresh, FrontChannelLogoutUri, IdentityProviderRestrictions and
    /// client Properties have no column, so a model mapped through these entities and back loses
    /// them.
    /// </summary>
    public class Client
    {
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string ClientUri { get; set; }
        public string LogoUri { get; set; }
        public bool RequireClientSecret { get; set; } = true;
        public bool RequirePkce { get; set; } = true;
        public bool RequireConsent { get; set; }
        public bool AllowOfflineAccess { get; set; }
        public bool AllowAccessTokensViaBrowser { get; set; }
        public bool AlwaysIncludeUserClaimsInIdToken { get; set; }
        public bool AlwaysSendClientClaims { get; set; }
        public bool EnableLocalLogin { get; set; } = true;
        public string ClientClaimsPrefix { get; set; } = "client_";
        public int IdentityTokenLifetime { get; set; } = 300;
        public int AccessTokenLifetime { get; set; } = 3600;
        public int AuthorizationCodeLifetime { get; set; } = 300;
        public int AbsoluteRefreshTokenLifetime { get; set; } = 2592000;
        public int SlidingRefreshTokenLifetime { get; set; } = 1296000;
        public int RefreshTokenExpiration { get; set; } = (int)Models.TokenExpiration.Absolute;
        public int RefreshTokenUsage { get; set; } = (int)Models.TokenUsage.OneTimeOnly;
        public int AccessTokenType { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;
        public List<ClientSecret> ClientSecrets { get; set; } = new();
        public List<ClientGrantType> AllowedGrantTypes { get; set; } = new();
        public List<ClientRedirectUri> RedirectUris { get; set; } = new();
        public List<ClientPostLogoutRedirectUri> PostLogoutRedirectUris { get; set; } = new();
        public List<ClientScope> AllowedScopes { get; set; } = new();
        public List<ClientCorsOrigin> AllowedCorsOrigins { get; set; } = new();
        public List<ClientClaim> Claims { get; set; } = new();
    }

    public abstract class ClientChild
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public Client Client { get; set; }
    }

    public class ClientSecret : ClientChild
    {
        public string Description { get; set; }
        public string Value { get; set; }
        public DateTime? Expiration { get; set; }
        public string Type { get; set; } = "SharedSecret";
        public DateTime Created { get; set; } = DateTime.UtcNow;
    }

    public class ClientGrantType : ClientChild
    {
        public string GrantType { get; set; }
    }

    public class ClientRedirectUri : ClientChild
    {
        public string RedirectUri { get; set; }
    }

    public class ClientPostLogoutRedirectUri : ClientChild
    {
        public string PostLogoutRedirectUri { get; set; }
    }

    public class ClientScope : ClientChild
    {
        public string Scope { get; set; }
    }

    public class ClientCorsOrigin : ClientChild
    {
        public string Origin { get; set; }
    }

    public class ClientClaim : ClientChild
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class IdentityResource
    {
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public bool Emphasize { get; set; }
        public bool ShowInDiscoveryDocument { get; set; } = true;
        public List<IdentityResourceClaim> UserClaims { get; set; } = new();
    }

    public class IdentityResourceClaim
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public int IdentityResourceId { get; set; }
        public IdentityResource IdentityResource { get; set; }
    }

    public class ApiResource
    {
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool ShowInDiscoveryDocument { get; set; } = true;
        public List<ApiResourceScope> Scopes { get; set; } = new();
        public List<ApiResourceClaim> UserClaims { get; set; } = new();
        public List<ApiResourceSecret> Secrets { get; set; } = new();
    }

    public class ApiResourceScope
    {
        public int Id { get; set; }
        public string Scope { get; set; }
        public int ApiResourceId { get; set; }
        public ApiResource ApiResource { get; set; }
    }

    public class ApiResourceClaim
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public int ApiResourceId { get; set; }
        public ApiResource ApiResource { get; set; }
    }

    public class ApiResourceSecret
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public DateTime? Expiration { get; set; }
        public string Type { get; set; } = "SharedSecret";
        public int ApiResourceId { get; set; }
        public ApiResource ApiResource { get; set; }
    }

    public class ApiScope
    {
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public bool Emphasize { get; set; }
        public bool ShowInDiscoveryDocument { get; set; } = true;
        public List<ApiScopeClaim> UserClaims { get; set; } = new();
    }

    public class ApiScopeClaim
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public int ScopeId { get; set; }
        public ApiScope Scope { get; set; }
    }

    public class PersistedGrant
    {
        public string Key { get; set; }
        public string Type { get; set; }
        public string SubjectId { get; set; }
        public string SessionId { get; set; }
        public string ClientId { get; set; }
        public string Description { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? Expiration { get; set; }
        public DateTime? ConsumedTime { get; set; }
        public string Data { get; set; }
    }
}

namespace Duende.IdentityServer.EntityFramework.DbContexts
{
    /// <summary>Clients and resources.</summary>
    public class ConfigurationDbContext(DbContextOptions<ConfigurationDbContext> options) : DbContext(options)
    {
        public DbSet<Client> Clients => Set<Client>();
        public DbSet<IdentityResource> IdentityResources => Set<IdentityResource>();
        public DbSet<ApiResource> ApiResources => Set<ApiResource>();
        public DbSet<ApiScope> ApiScopes => Set<ApiScope>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Client>(x =>
            {
                x.ToTable("Clients");
                // No column lengths are set here, whereas Duende's context limits columns such as
                // ClientId to 200 characters.
                x.HasIndex(p => p.ClientId).IsUnique();
                x.HasMany(p => p.ClientSecrets).WithOne(p => p.Client).HasForeignKey(p => p.ClientId).OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.AllowedGrantTypes).WithOne(p => p.Client).HasForeignKey(p => p.ClientId).OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.RedirectUris).WithOne(p => p.Client).HasForeignKey(p => p.ClientId).OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.PostLogoutRedirectUris).WithOne(p => p.Client).HasForeignKey(p => p.ClientId).OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.AllowedScopes).WithOne(p => p.Client).HasForeignKey(p => p.ClientId).OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.AllowedCorsOrigins).WithOne(p => p.Client).HasForeignKey(p => p.ClientId).OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.Claims).WithOne(p => p.Client).HasForeignKey(p => p.ClientId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<ClientSecret>().ToTable("ClientSecrets");
            modelBuilder.Entity<ClientGrantType>().ToTable("ClientGrantTypes");
            modelBuilder.Entity<ClientRedirectUri>().ToTable("ClientRedirectUris");
            modelBuilder.Entity<ClientPostLogoutRedirectUri>().ToTable("ClientPostLogoutRedirectUris");
            modelBuilder.Entity<ClientScope>().ToTable("ClientScopes");
            modelBuilder.Entity<ClientCorsOrigin>().ToTable("ClientCorsOrigins");
            modelBuilder.Entity<ClientClaim>().ToTable("ClientClaims");
            modelBuilder.Entity<IdentityResource>(x =>
            {
                x.ToTable("IdentityResources");
                x.HasIndex(p => p.Name).IsUnique();
                x.HasMany(p => p.UserClaims).WithOne(p => p.IdentityResource).HasForeignKey(p => p.IdentityResourceId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<IdentityResourceClaim>().ToTable("IdentityResourceClaims");
            modelBuilder.Entity<ApiResource>(x =>
            {
                x.ToTable("ApiResources");
                x.HasIndex(p => p.Name).IsUnique();
                x.HasMany(p => p.Scopes).WithOne(p => p.ApiResource).HasForeignKey(p => p.ApiResourceId).OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.UserClaims).WithOne(p => p.ApiResource).HasForeignKey(p => p.ApiResourceId).OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.Secrets).WithOne(p => p.ApiResource).HasForeignKey(p => p.ApiResourceId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<ApiResourceScope>().ToTable("ApiResourceScopes");
            modelBuilder.Entity<ApiResourceClaim>().ToTable("ApiResourceClaims");
            modelBuilder.Entity<ApiResourceSecret>().ToTable("ApiResourceSecrets");
            modelBuilder.Entity<ApiScope>(x =>
            {
                x.ToTable("ApiScopes");
                x.HasIndex(p => p.Name).IsUnique();
                x.HasMany(p => p.UserClaims).WithOne(p => p.Scope).HasForeignKey(p => p.ScopeId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<ApiScopeClaim>().ToTable("ApiScopeClaims");
        }
    }

    /// <summary>Authorization codes, refresh tokens and consents.</summary>
    public class PersistedGrantDbContext(DbContextOptions<PersistedGrantDbContext> options) : DbContext(options)
    {
        public DbSet<PersistedGrant> PersistedGrants => Set<PersistedGrant>();

        protected override void OnModelCreating(ModelBuilder modelBuilder) =>
            modelBuilder.Entity<PersistedGrant>(x =>
            {
                x.ToTable("PersistedGrants");
                // Key is the primary key here. Duende's table has a numeric Id key with a unique
                // index on Key, and it also indexes SubjectId, SessionId and Type together.
                x.HasKey(p => p.Key);
                x.HasIndex(p => new { p.SubjectId, p.ClientId, p.Type });
            });
    }
}

namespace Duende.IdentityServer.EntityFramework.Mappers
{
    public static class ModelMappers
    {
        public static Client ToEntity(this Models.Client model) => new()
        {
            Enabled = model.Enabled,
            ClientId = model.ClientId,
            ClientName = model.ClientName,
            ClientUri = model.ClientUri,
            LogoUri = model.LogoUri,
            RequireClientSecret = model.RequireClientSecret,
            RequirePkce = model.RequirePkce,
            RequireConsent = model.RequireConsent,
            AllowOfflineAccess = model.AllowOfflineAccess,
            AllowAccessTokensViaBrowser = model.AllowAccessTokensViaBrowser,
            AlwaysIncludeUserClaimsInIdToken = model.AlwaysIncludeUserClaimsInIdToken,
            AlwaysSendClientClaims = model.AlwaysSendClientClaims,
            EnableLocalLogin = model.EnableLocalLogin,
            ClientClaimsPrefix = model.ClientClaimsPrefix,
            IdentityTokenLifetime = model.IdentityTokenLifetime,
            AccessTokenLifetime = model.AccessTokenLifetime,
            AuthorizationCodeLifetime = model.AuthorizationCodeLifetime,
            AbsoluteRefreshTokenLifetime = model.AbsoluteRefreshTokenLifetime,
            SlidingRefreshTokenLifetime = model.SlidingRefreshTokenLifetime,
            RefreshTokenExpiration = (int)model.RefreshTokenExpiration,
            RefreshTokenUsage = (int)model.RefreshTokenUsage,
            AccessTokenType = (int)model.AccessTokenType,
            ClientSecrets = model.ClientSecrets.Select(x => new ClientSecret { Value = x.Value, Type = x.Type, Description = x.Description, Expiration = x.Expiration }).ToList(),
            AllowedGrantTypes = model.AllowedGrantTypes.Select(x => new ClientGrantType { GrantType = x }).ToList(),
            RedirectUris = model.RedirectUris.Select(x => new ClientRedirectUri { RedirectUri = x }).ToList(),
            PostLogoutRedirectUris = model.PostLogoutRedirectUris.Select(x => new ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x }).ToList(),
            AllowedScopes = model.AllowedScopes.Select(x => new ClientScope { Scope = x }).ToList(),
            AllowedCorsOrigins = model.AllowedCorsOrigins.Select(x => new ClientCorsOrigin { Origin = x }).ToList(),
            Claims = model.Claims.Select(x => new ClientClaim { Type = x.Type, Value = x.Value }).ToList(),
        };

        public static Models.Client ToModel(this Client entity) => new()
        {
            Enabled = entity.Enabled,
            ClientId = entity.ClientId,
            ClientName = entity.ClientName,
            ClientUri = entity.ClientUri,
            LogoUri = entity.LogoUri,
            RequireClientSecret = entity.RequireClientSecret,
            RequirePkce = entity.RequirePkce,
            RequireConsent = entity.RequireConsent,
            AllowOfflineAccess = entity.AllowOfflineAccess,
            AllowAccessTokensViaBrowser = entity.AllowAccessTokensViaBrowser,
            AlwaysIncludeUserClaimsInIdToken = entity.AlwaysIncludeUserClaimsInIdToken,
            AlwaysSendClientClaims = entity.AlwaysSendClientClaims,
            EnableLocalLogin = entity.EnableLocalLogin,
            ClientClaimsPrefix = entity.ClientClaimsPrefix,
            IdentityTokenLifetime = entity.IdentityTokenLifetime,
            AccessTokenLifetime = entity.AccessTokenLifetime,
            AuthorizationCodeLifetime = entity.AuthorizationCodeLifetime,
            AbsoluteRefreshTokenLifetime = entity.AbsoluteRefreshTokenLifetime,
            SlidingRefreshTokenLifetime = entity.SlidingRefreshTokenLifetime,
            RefreshTokenExpiration = (Models.TokenExpiration)entity.RefreshTokenExpiration,
            RefreshTokenUsage = (Models.TokenUsage)entity.RefreshTokenUsage,
            AccessTokenType = (Models.AccessTokenType)entity.AccessTokenType,
            ClientSecrets = entity.ClientSecrets.Select(x => new Models.Secret { Value = x.Value, Type = x.Type, Description = x.Description, Expiration = x.Expiration }).ToList(),
            AllowedGrantTypes = entity.AllowedGrantTypes.Select(x => x.GrantType).ToHashSet(),
            RedirectUris = entity.RedirectUris.Select(x => x.RedirectUri).ToHashSet(),
            PostLogoutRedirectUris = entity.PostLogoutRedirectUris.Select(x => x.PostLogoutRedirectUri).ToHashSet(),
            AllowedScopes = entity.AllowedScopes.Select(x => x.Scope).ToHashSet(),
            AllowedCorsOrigins = entity.AllowedCorsOrigins.Select(x => x.Origin).ToHashSet(),
            Claims = entity.Claims.Select(x => new Models.ClientClaim(x.Type, x.Value)).ToList(),
        };

        public static IdentityResource ToEntity(this Models.IdentityResource model) => new()
        {
            Enabled = model.Enabled,
            Name = model.Name,
            DisplayName = model.DisplayName,
            Description = model.Description,
            Required = model.Required,
            Emphasize = model.Emphasize,
            ShowInDiscoveryDocument = model.ShowInDiscoveryDocument,
            UserClaims = model.UserClaims.Select(x => new IdentityResourceClaim { Type = x }).ToList(),
        };

        public static Models.IdentityResource ToModel(this IdentityResource entity) =>
            new(entity.Name, entity.DisplayName, entity.UserClaims.Select(x => x.Type))
            {
                Enabled = entity.Enabled,
                Description = entity.Description,
                Required = entity.Required,
                Emphasize = entity.Emphasize,
                ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument,
            };

        /// <summary>
        /// Duende's API resource also has RequireResourceIndicator and allowed signing algorithms.
        /// This mapper and entity carry neither, so they do not survive a round trip.
        /// </summary>
        public static ApiResource ToEntity(this Models.ApiResource model)
        {
            var entity = new ApiResource
            {
                Enabled = model.Enabled,
                Name = model.Name,
                DisplayName = model.DisplayName,
                Description = model.Description,
                ShowInDiscoveryDocument = model.ShowInDiscoveryDocument,
                Scopes = model.Scopes.Select(x => new ApiResourceScope { Scope = x }).ToList(),
                Secrets = model.ApiSecrets.Select(x => new ApiResourceSecret { Value = x.Value, Type = x.Type, Description = x.Description, Expiration = x.Expiration }).ToList(),
            };
            entity.UserClaims = model.UserClaims.Select(x => new ApiResourceClaim { Type = x, ApiResource = entity }).ToList();
            return entity;
        }

        public static Models.ApiResource ToModel(this ApiResource entity) =>
            new(entity.Name, entity.DisplayName, entity.UserClaims.Select(x => x.Type))
            {
                Enabled = entity.Enabled,
                Description = entity.Description,
                ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument,
                Scopes = entity.Scopes.Select(x => x.Scope).ToHashSet(),
                ApiSecrets = entity.Secrets.Select(x => new Models.Secret { Value = x.Value, Type = x.Type, Description = x.Description, Expiration = x.Expiration }).ToList(),
            };

        public static ApiScope ToEntity(this Models.ApiScope model) => new()
        {
            Enabled = model.Enabled,
            Name = model.Name,
            DisplayName = model.DisplayName,
            Description = model.Description,
            Required = model.Required,
            Emphasize = model.Emphasize,
            ShowInDiscoveryDocument = model.ShowInDiscoveryDocument,
            UserClaims = model.UserClaims.Select(x => new ApiScopeClaim { Type = x }).ToList(),
        };

        /// <summary>
        /// ToEntity copies ShowInDiscoveryDocument, but this mapper does not copy it back. Duende's
        /// mapper does, so here a scope read from the database keeps whatever value the model's
        /// constructor gives.
        /// </summary>
        public static Models.ApiScope ToModel(this ApiScope entity) =>
            new(entity.Name, entity.DisplayName, entity.UserClaims.Select(x => x.Type))
            {
                Enabled = entity.Enabled,
                Description = entity.Description,
                Required = entity.Required,
                Emphasize = entity.Emphasize,
            };
    }
}

namespace Duende.IdentityServer.EntityFramework.Stores
{
    using Duende.IdentityServer.EntityFramework.DbContexts;
    using Duende.IdentityServer.EntityFramework.Mappers;

    public class ClientStore(ConfigurationDbContext context) : IClientStore
    {
        public async Task<Models.Client> FindClientByIdAsync(string clientId)
        {
            var client = await context.Clients.AsNoTracking().AsSplitQuery()
                .Include(x => x.ClientSecrets).Include(x => x.AllowedGrantTypes).Include(x => x.RedirectUris)
                .Include(x => x.PostLogoutRedirectUris).Include(x => x.AllowedScopes).Include(x => x.AllowedCorsOrigins)
                .Include(x => x.Claims).FirstOrDefaultAsync(x => x.ClientId == clientId);
            return client?.ToModel();
        }
    }

    public class ResourceStore(ConfigurationDbContext context) : IResourceStore
    {
        public async Task<IEnumerable<Models.IdentityResource>> FindIdentityResourcesByScopeNameAsync(IEnumerable<string> scopeNames) =>
            (await context.IdentityResources.AsNoTracking().Include(x => x.UserClaims).Where(x => scopeNames.Contains(x.Name)).ToListAsync()).Select(x => x.ToModel());

        public async Task<IEnumerable<Models.ApiScope>> FindApiScopesByNameAsync(IEnumerable<string> scopeNames) =>
            (await context.ApiScopes.AsNoTracking().Include(x => x.UserClaims).Where(x => scopeNames.Contains(x.Name)).ToListAsync()).Select(x => x.ToModel());

        public async Task<IEnumerable<Models.ApiResource>> FindApiResourcesByScopeNameAsync(IEnumerable<string> scopeNames) =>
            (await ApiResources().Where(x => x.Scopes.Any(s => scopeNames.Contains(s.Scope))).ToListAsync()).Select(x => x.ToModel());

        public async Task<IEnumerable<Models.ApiResource>> FindApiResourcesByNameAsync(IEnumerable<string> apiResourceNames) =>
            (await ApiResources().Where(x => apiResourceNames.Contains(x.Name)).ToListAsync()).Select(x => x.ToModel());

        private IQueryable<ApiResource> ApiResources() =>
            context.ApiResources.AsNoTracking().AsSplitQuery().Include(x => x.Scopes).Include(x => x.UserClaims).Include(x => x.Secrets);
    }

    public class PersistedGrantStore(PersistedGrantDbContext context) : IPersistedGrantStore
    {
        /// <summary>
        /// A DbUpdateConcurrencyException from the save leaves this method, whereas Duende's store
        /// catches it and logs a warning.
        /// </summary>
        public async Task StoreAsync(Models.PersistedGrant grant)
        {
            var existing = await context.PersistedGrants.FindAsync(grant.Key);
            if (existing == null)
                context.PersistedGrants.Add(existing = new PersistedGrant { Key = grant.Key });
            existing.Type = grant.Type;
            existing.SubjectId = grant.SubjectId;
            existing.SessionId = grant.SessionId;
            existing.ClientId = grant.ClientId;
            existing.Description = grant.Description;
            existing.CreationTime = grant.CreationTime;
            existing.Expiration = grant.Expiration;
            existing.ConsumedTime = grant.ConsumedTime;
            existing.Data = grant.Data;
            await context.SaveChangesAsync();
        }

        public async Task<Models.PersistedGrant> GetAsync(string key) => ToModel(await context.PersistedGrants.AsNoTracking().FirstOrDefaultAsync(x => x.Key == key));

        /// <summary>
        /// This takes a bare subject id, whereas Duende's store takes a PersistedGrantFilter that
        /// can also match session, client and grant type.
        /// </summary>
        public async Task<IEnumerable<Models.PersistedGrant>> GetAllAsync(string subjectId) =>
            (await context.PersistedGrants.AsNoTracking().Where(x => x.SubjectId == subjectId).ToListAsync()).Select(ToModel).ToList();

        public Task RemoveAsync(string key) => context.PersistedGrants.Where(x => x.Key == key).ExecuteDeleteAsync();

        /// <summary>
        /// Grants are matched here only on subject and client together, whereas Duende's
        /// RemoveAllAsync takes a PersistedGrantFilter that can also match session and grant type.
        /// </summary>
        public Task RemoveAllAsync(string subjectId, string clientId) =>
            context.PersistedGrants.Where(x => x.SubjectId == subjectId && x.ClientId == clientId).ExecuteDeleteAsync();

        private static Models.PersistedGrant ToModel(PersistedGrant x) => x == null ? null : new Models.PersistedGrant
        {
            Key = x.Key, Type = x.Type, SubjectId = x.SubjectId, SessionId = x.SessionId, ClientId = x.ClientId,
            Description = x.Description, CreationTime = x.CreationTime, Expiration = x.Expiration, ConsumedTime = x.ConsumedTime, Data = x.Data,
        };
    }
}
