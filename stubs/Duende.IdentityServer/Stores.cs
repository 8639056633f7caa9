// Stand-in for Duende.IdentityServer (not served): the client, resource and grant stores.
using System.Security.Cryptography;
using System.Text.Json;
using Duende.IdentityServer.Models;

namespace Duende.IdentityServer.Stores
{
    public interface IClientStore
    {
        Task<Client> FindClientByIdAsync(string clientId);
    }

    public static class ClientStoreExtensions
    {
        public static async Task<Client> FindEnabledClientByIdAsync(this IClientStore store, string clientId)
        {
            // An empty or null id gives null here without asking the store, while Duende passes
            // every id to FindClientByIdAsync and only then checks Enabled.
            var client = string.IsNullOrEmpty(clientId) ? null : await store.FindClientByIdAsync(clientId);
            return client?.Enabled == true ? client : null;
        }
    }

    public interface IResourceStore
    {
        Task<IEnumerable<IdentityResource>> FindIdentityResourcesByScopeNameAsync(IEnumerable<string> scopeNames);

        Task<IEnumerable<ApiScope>> FindApiScopesByNameAsync(IEnumerable<string> scopeNames);

        Task<IEnumerable<ApiResource>> FindApiResourcesByScopeNameAsync(IEnumerable<string> scopeNames);

        Task<IEnumerable<ApiResource>> FindApiResourcesByNameAsync(IEnumerable<string> apiResourceNames);
    }

    public static class ResourceStoreExtensions
    {
        /// <summary>
        /// Only the three lookups are combined here; Duende also sets OfflineAccess when
        /// offline_access is among the scope names and throws when identity resources, API
        /// resources or API scopes share a name.
        /// </summary>
        public static async Task<Resources> FindResourcesByScopeAsync(this IResourceStore store, IEnumerable<string> scopeNames) => new(
            await store.FindIdentityResourcesByScopeNameAsync(scopeNames),
            await store.FindApiResourcesByScopeNameAsync(scopeNames),
            await store.FindApiScopesByNameAsync(scopeNames));
    }

    public interface IPersistedGrantStore
    {
        Task StoreAsync(PersistedGrant grant);

        Task<PersistedGrant> GetAsync(string key);

        Task<IEnumerable<PersistedGrant>> GetAllAsync(string subjectId);

        Task RemoveAsync(string key);

        Task RemoveAllAsync(string subjectId, string clientId);
    }

    public interface IRefreshTokenStore
    {
        Task<string> StoreRefreshTokenAsync(RefreshToken refreshToken);

        Task<RefreshToken> GetRefreshTokenAsync(string refreshTokenHandle);

        Task RemoveRefreshTokenAsync(string refreshTokenHandle);
    }

    /// <summary>Grants of one type kept in the grant store under the hash of their handle.</summary>
    public class GrantStore<T>(string grantType, IPersistedGrantStore store, Serialization.IPersistentGrantSerializer serializer) where T : class
    {
        protected async Task<string> StoreItemAsync(T item, string clientId, string subjectId, string description, DateTime created, int lifetime)
        {
            var handle = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            await store.StoreAsync(new PersistedGrant
            {
                Key = Key(handle),
                Type = grantType,
                ClientId = clientId,
                SubjectId = subjectId,
                Description = description,
                CreationTime = created,
                Expiration = created.AddSeconds(lifetime),
                Data = serializer.Serialize(item),
            });
            return handle;
        }

        protected async Task<T> GetItemAsync(string handle)
        {
            var grant = handle == null ? null : await store.GetAsync(Key(handle));
            return grant?.Type == grantType && (grant.Expiration == null || grant.Expiration > DateTime.UtcNow) ? serializer.Deserialize<T>(grant.Data) : null;
        }

        protected Task RemoveItemAsync(string handle) => store.RemoveAsync(Key(handle));

        private string Key(string handle) => Convert.ToBase64String(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(handle + ":" + grantType)));
    }

    public class DefaultRefreshTokenStore(IPersistedGrantStore store, Serialization.IPersistentGrantSerializer serializer)
        : GrantStore<RefreshToken>("refresh_token", store, serializer), IRefreshTokenStore
    {
        public Task<string> StoreRefreshTokenAsync(RefreshToken refreshToken) =>
            StoreItemAsync(refreshToken, refreshToken.ClientId, refreshToken.SubjectId, string.Join(" ", refreshToken.Scopes), refreshToken.CreationTime, refreshToken.Lifetime);

        public Task<RefreshToken> GetRefreshTokenAsync(string refreshTokenHandle) => GetItemAsync(refreshTokenHandle);

        public Task RemoveRefreshTokenAsync(string refreshTokenHandle) => RemoveItemAsync(refreshTokenHandle);
    }

    /// <summary>An authorization code, kept until the client exchanges it.</summary>
    public class AuthorizationCode
    {
        public DateTime CreationTime { get; set; }
        public int Lifetime { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public string CodeChallenge { get; set; }
        public string CodeChallengeMethod { get; set; }
        public string Nonce { get; set; }
        public List<string> Scopes { get; set; } = new();
        public List<ClaimLite> Subject { get; set; } = new();
    }

    public class AuthorizationCodeStore(IPersistedGrantStore store, Serialization.IPersistentGrantSerializer serializer)
        : GrantStore<AuthorizationCode>("authorization_code", store, serializer)
    {
        public Task<string> StoreAuthorizationCodeAsync(AuthorizationCode code) =>
            StoreItemAsync(code, code.ClientId, code.Subject.FirstOrDefault(x => x.Type == "sub")?.Value, string.Join(" ", code.Scopes), code.CreationTime, code.Lifetime);

        public Task<AuthorizationCode> GetAuthorizationCodeAsync(string code) => GetItemAsync(code);

        public Task RemoveAuthorizationCodeAsync(string code) => RemoveItemAsync(code);
    }
}

namespace Duende.IdentityServer.Stores.Serialization
{
    public interface IPersistentGrantSerializer
    {
        string Serialize<T>(T value);

        T Deserialize<T>(string json);
    }

    public class PersistentGrantSerializer : IPersistentGrantSerializer
    {
        /// <summary>
        /// Plain System.Text.Json with default options here, while Duende's serializer adds its own
        /// settings and converters for claims.
        /// </summary>
        public string Serialize<T>(T value) => JsonSerializer.Serialize(value);

        public T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json);
    }
}
