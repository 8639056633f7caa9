// Stand-in for Duende.IdentityServer (not served): validation of clients, secrets, redirect URIs,
// tokens and introspection requests.
using System.Collections.Specialized;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Duende.IdentityServer.Validation;

public class ValidationResult
{
    public bool IsError { get; set; } = true;
    public string Error { get; set; }
    public string ErrorDescription { get; set; }
}

public class ClientSecretValidationResult : ValidationResult
{
    public Client Client { get; set; }
    public ParsedSecret Secret { get; set; }
    public string Confirmation { get; set; }
}

public class SecretValidationResult
{
    public bool Success { get; set; }
    public string Confirmation { get; set; }
}

public class TokenValidationResult : ValidationResult
{
    public IEnumerable<Claim> Claims { get; set; } = [];
    public Client Client { get; set; }
    public string Jwt { get; set; }
    public RefreshToken RefreshToken { get; set; }
}

public class IntrospectionRequestValidationContext
{
    public NameValueCollection Parameters { get; set; }
    public ApiResource Api { get; set; }
    public Client Client { get; set; }
}

public class IntrospectionRequestValidationResult : ValidationResult
{
    public NameValueCollection Parameters { get; set; }
    public ApiResource Api { get; set; }
    public Client Client { get; set; }
    public IEnumerable<Claim> Claims { get; set; }
    public bool IsActive { get; set; }
    public string Token { get; set; }
}

/// <summary>Reads the client's id and secret from a request.</summary>
public interface ISecretsListParser
{
    Task<ParsedSecret> ParseAsync(HttpContext context);
}

/// <summary>Checks a secret against a client's secrets.</summary>
public interface ISecretsListValidator
{
    Task<SecretValidationResult> ValidateAsync(IEnumerable<Secret> secrets, ParsedSecret parsedSecret);
}

/// <summary>Reads the client id and secret from the Basic header or the form body.</summary>
public class SecretParser : ISecretsListParser
{
    public async Task<ParsedSecret> ParseAsync(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            // Base64 that does not decode throws FormatException out of this stub, while Duende's
            // Basic parser catches it, logs a warning and reports no secret.
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())).Split(':', 2);
            if (pair.Length == 2)
                return Parsed(Uri.UnescapeDataString(pair[0]), Uri.UnescapeDataString(pair[1]));
        }

        if (context.Request.HasFormContentType)
        {
            var form = await context.Request.ReadFormAsync();
            if (!string.IsNullOrEmpty(form["client_id"]))
                return Parsed(form["client_id"], form["client_secret"]);
        }

        return null;
    }

    private static ParsedSecret Parsed(string id, string secret) => new()
    {
        Id = id,
        Credential = secret,
        Type = string.IsNullOrEmpty(secret) ? IdentityServerConstants.ParsedSecretTypes.NoSecret : IdentityServerConstants.ParsedSecretTypes.SharedSecret,
    };
}

/// <summary>Compares a shared secret's SHA-256 hash with the client's unexpired secrets.</summary>
public class SecretValidator(IClock clock) : ISecretsListValidator
{
    public Task<SecretValidationResult> ValidateAsync(IEnumerable<Secret> secrets, ParsedSecret parsedSecret)
    {
        // Only the SHA-256 hash of the credential is compared, and against every unexpired secret
        // of any type, while Duende looks only at shared secrets and also accepts a match on the
        // SHA-512 hash.
        var success = parsedSecret?.Type == IdentityServerConstants.ParsedSecretTypes.SharedSecret
                      && parsedSecret.Credential is string credential
                      && secrets.Where(x => x.Expiration == null || x.Expiration > clock.UtcNow.UtcDateTime)
                          .Any(x => CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(x.Value ?? string.Empty), Encoding.UTF8.GetBytes(credential.Sha256())));
        return Task.FromResult(new SecretValidationResult { Success = success });
    }
}

public interface IClientSecretValidator
{
    Task<ClientSecretValidationResult> ValidateAsync(HttpContext context);
}

/// <summary>Finds the client of a request and checks its secret.</summary>
public class ClientSecretValidator : IClientSecretValidator
{
    private readonly IClientStore _clients;
    private readonly ISecretsListParser _parser;
    private readonly ISecretsListValidator _validator;
    private readonly IEventService _events;
    private readonly ILogger _logger;

    public ClientSecretValidator(IClientStore clients, ISecretsListParser parser, ISecretsListValidator validator, IEventService events, ILogger<ClientSecretValidator> logger)
    {
        _clients = clients;
        _parser = parser;
        _validator = validator;
        _events = events;
        _logger = logger;
    }

    public async Task<ClientSecretValidationResult> ValidateAsync(HttpContext context)
    {
        var fail = new ClientSecretValidationResult { IsError = true, Error = "invalid_client" };
        var parsed = await _parser.ParseAsync(context);
        // With no credentials found this stub returns without an event, while Duende also raises a
        // client authentication failure event and logs an error.
        if (parsed == null)
            return fail;

        var client = await _clients.FindEnabledClientByIdAsync(parsed.Id);
        if (client == null)
        {
            await _events.RaiseAsync(new ClientAuthenticationFailureEvent(parsed.Id, "Unknown client"));
            return fail;
        }

        // Duende also skips this check for a client that uses only the implicit grant and copies
        // the secret result's Confirmation into the result; this stub does neither.
        if (client.RequireClientSecret && !(await _validator.ValidateAsync(client.ClientSecrets, parsed)).Success)
        {
            _logger.LogError("Client secret validation failed for client: {clientId}.", client.ClientId);
            await _events.RaiseAsync(new ClientAuthenticationFailureEvent(client.ClientId, "Invalid client secret"));
            return fail;
        }

        await _events.RaiseAsync(new ClientAuthenticationSuccessEvent(client.ClientId, parsed.Type));
        return new ClientSecretValidationResult { IsError = false, Client = client, Secret = parsed };
    }
}

public interface IRedirectUriValidator
{
    Task<bool> IsRedirectUriValidAsync(string requestedUri, Client client);

    Task<bool> IsPostLogoutRedirectUriValidAsync(string requestedUri, Client client);
}

/// <summary>A redirect URI is valid when the client registers exactly that URI.</summary>
public class StrictRedirectUriValidator : IRedirectUriValidator
{
    public virtual Task<bool> IsRedirectUriValidAsync(string requestedUri, Client client) =>
        Task.FromResult(client.RedirectUris.Contains(requestedUri, StringComparer.OrdinalIgnoreCase));

    public virtual Task<bool> IsPostLogoutRedirectUriValidAsync(string requestedUri, Client client) =>
        Task.FromResult(client.PostLogoutRedirectUris.Contains(requestedUri, StringComparer.OrdinalIgnoreCase));
}

/// <summary>Validates access tokens (JWTs this server signed) and refresh tokens.</summary>
public interface ITokenValidator
{
    Task<TokenValidationResult> ValidateAccessTokenAsync(string token, string expectedScope = null);

    Task<TokenValidationResult> ValidateIdentityTokenAsync(string token, string clientId = null, bool validateLifetime = true);
}

public interface IIntrospectionRequestValidator
{
    Task<IntrospectionRequestValidationResult> ValidateAsync(IntrospectionRequestValidationContext context);
}
