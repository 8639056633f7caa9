// Stand-in for Duende.IdentityServer (not served): the models, resources and grants that the
// authentication server uses.
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace Duende.IdentityServer.Models;

public enum TokenExpiration { Sliding = 0, Absolute = 1 }

public enum TokenUsage { ReUse = 0, OneTimeOnly = 1 }

public enum AccessTokenType { Jwt = 0, Reference = 1 }

/// <summary>A registered client.</summary>
public class Client
{
    public bool Enabled { get; set; } = true;
    public string ClientId { get; set; }
    public string ClientName { get; set; }
    public string ClientUri { get; set; }
    public string LogoUri { get; set; }
    public bool RequireClientSecret { get; set; } = true;
    public bool RequirePkce { get; set; } = true;
    public bool RequireConsent { get; set; }
    public bool AllowRememberConsent { get; set; } = true;
    public bool IncludeJwtId { get; set; } = true;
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
    public TokenExpiration RefreshTokenExpiration { get; set; } = TokenExpiration.Absolute;
    public TokenUsage RefreshTokenUsage { get; set; } = TokenUsage.OneTimeOnly;
    public AccessTokenType AccessTokenType { get; set; } = AccessTokenType.Jwt;
    public ICollection<Secret> ClientSecrets { get; set; } = new HashSet<Secret>();
    public ICollection<string> AllowedGrantTypes { get; set; } = new HashSet<string>();
    public ICollection<string> RedirectUris { get; set; } = new HashSet<string>();
    public ICollection<string> PostLogoutRedirectUris { get; set; } = new HashSet<string>();
    public ICollection<string> AllowedScopes { get; set; } = new HashSet<string>();
    public ICollection<string> AllowedCorsOrigins { get; set; } = new HashSet<string>();
    public ICollection<ClientClaim> Claims { get; set; } = new HashSet<ClientClaim>();
    public ICollection<string> IdentityProviderRestrictions { get; set; } = new HashSet<string>();

    public bool IsImplicitOnly() => AllowedGrantTypes.Count == 1 && AllowedGrantTypes.Contains(GrantType.Implicit);
}

/// <summary>A claim that a client's tokens carry.</summary>
public class ClientClaim
{
    public ClientClaim()
    {
    }

    public ClientClaim(string type, string value)
    {
        Type = type;
        Value = value;
    }

    public string Type { get; set; }
    public string Value { get; set; }
    public string ValueType { get; set; } = ClaimValueTypes.String;
}

/// <summary>A client or API secret; shared secrets are kept as their SHA-256 hash.</summary>
public class Secret
{
    public Secret()
    {
    }

    public Secret(string value, DateTime? expiration = null)
    {
        Value = value;
        Expiration = expiration;
    }

    public Secret(string value, string description, DateTime? expiration = null) : this(value, expiration)
    {
        Description = description;
    }

    public string Description { get; set; }
    public string Value { get; set; }
    public DateTime? Expiration { get; set; }
    public string Type { get; set; } = "SharedSecret";
}

public static class HashExtensions
{
    public static string Sha256(this string input) =>
        string.IsNullOrEmpty(input) ? string.Empty : Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
}

public static class GrantType
{
    public const string Implicit = "implicit";
    public const string Hybrid = "hybrid";
    public const string AuthorizationCode = "authorization_code";
    public const string ClientCredentials = "client_credentials";
    public const string ResourceOwnerPassword = "password";
    public const string RefreshToken = "refresh_token";
}

public static class GrantTypes
{
    public static ICollection<string> Implicit => [GrantType.Implicit];
    public static ICollection<string> Code => [GrantType.AuthorizationCode];
    public static ICollection<string> ClientCredentials => [GrantType.ClientCredentials];
    public static ICollection<string> ImplicitAndClientCredentials => [GrantType.Implicit, GrantType.ClientCredentials];
    public static ICollection<string> CodeAndClientCredentials => [GrantType.AuthorizationCode, GrantType.ClientCredentials];
}

/// <summary>What resources have in common.</summary>
public abstract class Resource
{
    public bool Enabled { get; set; } = true;
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public bool ShowInDiscoveryDocument { get; set; } = true;
    public ICollection<string> UserClaims { get; set; } = new HashSet<string>();
}

/// <summary>Claims about the user that a scope of the same name asks for.</summary>
public class IdentityResource : Resource
{
    public IdentityResource()
    {
    }

    public IdentityResource(string name, IEnumerable<string> userClaims) : this(name, name, userClaims)
    {
    }

    /// <summary>
    /// Takes any name and any userClaims, null or empty included, and simply adds what it gets;
    /// Duende's IdentityResource constructor throws for a missing name and for an empty claim list.
    /// </summary>
    public IdentityResource(string name, string displayName, IEnumerable<string> userClaims)
    {
        Name = name;
        DisplayName = displayName;
        foreach (var claim in userClaims ?? [])
            UserClaims.Add(claim);
    }

    public bool Required { get; set; }
    public bool Emphasize { get; set; }
}

/// <summary>The standard identity resources of OpenID Connect.</summary>
public static class IdentityResources
{
    public class OpenId : IdentityResource
    {
        public OpenId() : base("openid", "Your user identifier", ["sub"]) => Required = true;
    }

    public class Profile : IdentityResource
    {
        public Profile() : base("profile", "User profile", ["name", "family_name", "given_name", "middle_name", "nickname", "preferred_username", "profile", "picture", "website", "gender", "birthdate", "zoneinfo", "locale", "updated_at"]) => Emphasize = true;
    }

    public class Email : IdentityResource
    {
        public Email() : base("email", "Your email address", ["email", "email_verified"]) => Emphasize = true;
    }

    public class Phone : IdentityResource
    {
        public Phone() : base("phone", "Your phone number", ["phone_number", "phone_number_verified"]) => Emphasize = true;
    }

    public class Address : IdentityResource
    {
        public Address() : base("address", "Your postal address", ["address"]) => Emphasize = true;
    }
}

/// <summary>An API, with the scopes that reach it.</summary>
public class ApiResource : Resource
{
    public ApiResource()
    {
    }

    /// <summary>
    /// A null or blank name is stored as given here, whereas Duende's ApiResource constructor
    /// throws ArgumentNullException for it.
    /// </summary>
    public ApiResource(string name, string displayName = null, IEnumerable<string> userClaims = null)
    {
        Name = name;
        DisplayName = displayName;
        foreach (var claim in userClaims ?? [])
            UserClaims.Add(claim);
    }

    public ICollection<string> Scopes { get; set; } = new HashSet<string>();
    public ICollection<Secret> ApiSecrets { get; set; } = new HashSet<Secret>();
}

/// <summary>A scope a client may ask an access token for.</summary>
public class ApiScope : Resource
{
    public ApiScope()
    {
    }

    /// <summary>
    /// A null or blank name is stored as given here, whereas Duende's ApiScope constructor throws
    /// ArgumentNullException for it.
    /// </summary>
    public ApiScope(string name, string displayName = null, IEnumerable<string> userClaims = null)
    {
        Name = name;
        DisplayName = displayName;
        foreach (var claim in userClaims ?? [])
            UserClaims.Add(claim);
    }

    public bool Required { get; set; }
    public bool Emphasize { get; set; }
}

/// <summary>A set of resources.</summary>
public class Resources
{
    public Resources()
    {
    }

    public Resources(IEnumerable<IdentityResource> identityResources, IEnumerable<ApiResource> apiResources, IEnumerable<ApiScope> apiScopes)
    {
        IdentityResources = identityResources.ToList();
        ApiResources = apiResources.ToList();
        ApiScopes = apiScopes.ToList();
    }

    public ICollection<IdentityResource> IdentityResources { get; set; } = new List<IdentityResource>();
    public ICollection<ApiResource> ApiResources { get; set; } = new List<ApiResource>();
    public ICollection<ApiScope> ApiScopes { get; set; } = new List<ApiScope>();
}

/// <summary>A secret read from a request.</summary>
public class ParsedSecret
{
    public string Id { get; set; }
    public object Credential { get; set; }
    public string Type { get; set; }
    public Dictionary<string, string> Properties { get; set; } = new();
}

/// <summary>A refresh token as kept in the grant store.</summary>
public class RefreshToken
{
    public DateTime CreationTime { get; set; }
    public int Lifetime { get; set; }
    public DateTime? ConsumedTime { get; set; }
    public string ClientId { get; set; }
    public string SubjectId { get; set; }
    public string SessionId { get; set; }
    public string Description { get; set; }
    public List<ClaimLite> Subject { get; set; } = new();
    public List<string> Scopes { get; set; } = new();

    public ClaimsPrincipal GetSubject() => new(new ClaimsIdentity(Subject.Select(x => new Claim(x.Type, x.Value)), "refresh"));
}

/// <summary>A claim as stored.</summary>
public class ClaimLite
{
    public string Type { get; set; }
    public string Value { get; set; }
}

/// <summary>A stored grant (authorization code, refresh token, consent).</summary>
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

/// <summary>A user's grant to a client, as the grants page lists it.</summary>
public class Grant
{
    public string SubjectId { get; set; }
    public string ClientId { get; set; }
    public string Description { get; set; }
    public IEnumerable<string> Scopes { get; set; } = [];
    public DateTime CreationTime { get; set; }
    public DateTime? Expiration { get; set; }
}

/// <summary>The request behind a sign-in page's return URL.</summary>
public class AuthorizationRequest
{
    public Client Client { get; set; }
    public string RedirectUri { get; set; }
    public string LoginHint { get; set; }
    public string IdP { get; set; }
    public string Tenant { get; set; }
    public IEnumerable<string> AcrValues { get; set; } = [];
    public Dictionary<string, string> Parameters { get; set; } = new();
}

/// <summary>The request behind a sign-out page.</summary>
public class LogoutRequest
{
    public string ClientId { get; set; }
    public string ClientName { get; set; }
    public string PostLogoutRedirectUri { get; set; }
    public string SubjectId { get; set; }
    public string SessionId { get; set; }
    public string SignOutIFrameUrl { get; set; }
    public bool ShowSignoutPrompt { get; set; } = true;
    public IEnumerable<string> ClientIds { get; set; } = [];
    public System.Collections.Specialized.NameValueCollection Parameters { get; set; } = new();
}

/// <summary>An error shown by the error page.</summary>
public class ErrorMessage
{
    public string Error { get; set; }
    public string ErrorDescription { get; set; }
    public string RequestId { get; set; }
    public string RedirectUri { get; set; }
    public string ClientId { get; set; }
    public string DisplayMode { get; set; }
    public string UiLocales { get; set; }
    public string ResponseMode { get; set; }
}

/// <summary>The claims asked of the profile service for a token or user info.</summary>
public class ProfileDataRequestContext
{
    public ProfileDataRequestContext()
    {
    }

    public ProfileDataRequestContext(ClaimsPrincipal subject, Client client, string caller, IEnumerable<string> requestedClaimTypes)
    {
        Subject = subject;
        Client = client;
        Caller = caller;
        RequestedClaimTypes = requestedClaimTypes;
    }

    public ClaimsPrincipal Subject { get; set; }
    public Client Client { get; set; }
    public string Caller { get; set; }
    public IEnumerable<string> RequestedClaimTypes { get; set; } = [];
    public List<Claim> IssuedClaims { get; set; } = new();

    public void AddRequestedClaims(IEnumerable<Claim> claims) =>
        IssuedClaims.AddRange(claims.Where(x => RequestedClaimTypes.Contains(x.Type)));
}

/// <summary>Whether a user may still get tokens.</summary>
public class IsActiveContext(ClaimsPrincipal subject, Client client, string caller)
{
    public ClaimsPrincipal Subject { get; } = subject;
    public Client Client { get; } = client;
    public string Caller { get; } = caller;
    public bool IsActive { get; set; } = true;
}
