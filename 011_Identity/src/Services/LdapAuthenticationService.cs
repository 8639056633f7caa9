/*
 * Authenticates a user against the configured LDAP servers by trying each in turn and returning a
 * claims principal from the first one that succeeds. For each server it connects and may upgrade
 * to TLS. It then either binds directly with the supplied provider key, or binds with the server's
 * own credentials, searches for the user and rebinds as the found entry with the given password.
 * Server settings are passed through the protector before their credentials and search settings
 * are used. When no server succeeds, the per-server failures, keyed by server id, are returned
 * together as one failure.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading.Tasks;

using Core;
using Core.Extensions;

using Identity.Configuration;
using Identity.Extensions;
using Identity.Models.Ldap;

using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Novell.Directory.Ldap;

#endregion

namespace Identity.Services;

/// <summary>
/// Provides Ldap authentication functionality.
/// </summary>
/// <remarks>
/// Provides Ldap authentication functionality.
/// </remarks>
/// <param name="options">Options instance to be used by the service.</param>
/// <param name="protector">The ldap protector instance.</param>
/// <param name="identityOptions">Options instance to be used by the service.</param>
/// <param name="logger">Logger instance to be used by the service.</param>
/// <exception cref="ArgumentNullException">
/// The argument <paramref name="options"/> is null.
/// </exception>
/// <remarks>Service default constructor.</remarks>
public class LdapAuthenticationService(IOptionsSnapshot<LdapAuthenticationOptions> options, ILdapProtector protector, IOptions<IdentityOptions> identityOptions, ILogger<LdapAuthenticationService> logger) : ILdapAuthenticationService
{
    #region Fields

    /// <summary>
    /// The <see cref="IdentityOptions"/> instance.
    /// </summary>
    private readonly IdentityOptions _identityOptions = identityOptions?.Value ?? throw new ArgumentNullException(nameof(identityOptions));
    /// <summary>
    /// The <see cref="ILdapProtector"/> instance.
    /// </summary>
    private readonly ILdapProtector _protector = protector ?? throw new ArgumentNullException(nameof(protector));

    private readonly ILogger<LdapAuthenticationService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// The snapshot value is read once, so the server list and flags stay fixed for the lifetime of
    /// this instance.
    /// </summary>
    private readonly LdapAuthenticationOptions _options = options?.Value ?? throw new ArgumentNullException(nameof(options));

    #endregion

    #region Methods

    /// <summary>
    /// Used when a direct bind with the provider key succeeds, so no directory attributes are read
    /// and the only claim is the key itself.
    /// </summary>
    private ClaimsPrincipal CreateUser(string providerKey, string scheme)
    {
        return new ClaimsPrincipal
        (
            new ClaimsIdentity
            (
                new List<Claim>().AddClaim(ClaimTypes.NameIdentifier, providerKey),
                scheme
            )
        );
    }

    /// <summary>
    /// Each claim comes from the attribute whose name is configured in the server options. For
    /// example, if Email is set to "mail", the string value of the entry's "mail" attribute becomes
    /// the "email" claim. The entry's DN becomes the name identifier, which is the form the
    /// provider-key bind expects.
    /// </summary>
    private ClaimsPrincipal CreateUser(LdapEntry user, LdapServerOptions options, string scheme, string userName)
    {
        var attrs = user.GetAttributeSet().Select(x => x.Value).ToList();
        // With email user names allowed, the id is the name as entered; otherwise it is the
        // configured UserName attribute, or null when the entry lacks that attribute.
        var id = _options.AllowEmailUserNames ? userName : attrs.FirstOrDefault(x => x.Name == options.UserName)?.StringValue;

        return new ClaimsPrincipal
        (
            new ClaimsIdentity
            (
                new List<Claim>().AddClaim(_identityOptions.ClaimsIdentity.UserIdClaimType, id)
                                 .AddClaim(ClaimTypes.NameIdentifier, user.Dn)
                                 .AddClaim(_identityOptions.ClaimsIdentity.UserNameClaimType, attrs.FirstOrDefault(x => x.Name == options.DisplayName)?.StringValue)
                                 .AddClaim("given_name", attrs.FirstOrDefault(x => x.Name == options.FirstName)?.StringValue)
                                 .AddClaim("family_name", attrs.FirstOrDefault(x => x.Name == options.LastName)?.StringValue)
                                 .AddClaim("email", attrs.FirstOrDefault(x => x.Name == options.Email)?.StringValue)
                                 .AddClaim("phone_number", attrs.FirstOrDefault(x => x.Name == options.TelephoneNumber)?.StringValue),
                scheme,
                _identityOptions.ClaimsIdentity.UserNameClaimType,
                _identityOptions.ClaimsIdentity.RoleClaimType
            )
        );
    }

    /// <summary>
    /// Escapes the special characters of a value placed into an ldap search filter.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        // The backslash must be escaped first. Escaping it later would re-escape the backslashes
        // added by the other replacements, for example "a*b" becomes "a\2ab".
        return value.Replace("\\", "\\5c")
                    .Replace("*", "\\2a")
                    .Replace("(", "\\28")
                    .Replace(")", "\\29")
                    .Replace("\0", "\\00");
    }

    /// <summary>
    /// Creates an <see cref="ILdapConnection"/> instance.
    /// </summary>
    /// <returns>
    /// Returns an <see cref="ILdapConnection"/> instance.
    /// </returns>
    protected virtual ILdapConnection CreateConnection()
    {
        // Virtual so a derived type can supply a different connection, for example in tests.
        return new LdapConnection();
    }

    /// <summary>
    /// Creates an <see cref="ILdapAuthHandler"/> instance.
    /// </summary>
    /// <returns>
    /// Returns an <see cref="ILdapAuthHandler"/> instance.
    /// </returns>
    protected virtual ILdapAuthHandler CreateAuthHandler(string? userName, string? password)
    {
        // Receives the server's bind credentials and is installed on the connection constraints as
        // the referral handler.
        return new LdapReferralHandler(userName, password);
    }

    /// <summary>
    /// All the work is synchronous, and the result is wrapped in an already completed task.
    /// </summary>
    public Task<Result<ClaimsPrincipal>> SignInAsync(string userName, string? password, string? providerKey, bool isPersistent, string scheme)
    {
        // Keyed by server id, so two servers sharing an id keep only the last error.
        var errors = new Dictionary<string, Exception>();

        if (!_options.AllowEmailUserNames)
        {
            // Without email user names, the converted name is what goes into the search filter and
            // the claims.
            userName = userName.GetLdapUserName();
        }

        foreach(var server in _options.Servers)
        {
            _logger.LogTrace("Connecting to host {Host}.", server.Host);

            // This checks the raw server entry before unprotecting it; a server without
            // credentials is recorded as failed and never contacted.
            if (server.Credentials == null)
            {
                
                _logger.LogError("Failed to login to server '{Server}'.  Credentials required.", server.Id);
                
                errors[server.Id] = new ArgumentException($"Server '{server.Id}' Credentials are required.");
                
                continue;
            }
            
            try
            {

                // Inside the try, so a missing password is recorded as an error for each server
                // rather than ending the loop. A simple bind with an empty password is an
                // unauthenticated bind, which could report success without checking the user.
                if (string.IsNullOrEmpty(password))
                {
                    throw new ArgumentException("A password is required.", nameof(password));
                }

                // Disposed at the end of each iteration, so every server gets a fresh connection.
                using var connection = CreateConnection();

                connection.SecureSocketLayer = server.UseSsl;
                // The certificate is accepted only when the platform reported no SSL policy
                // errors.
                connection.UserDefinedServerCertValidationDelegate += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                // Credentials, referral setting, filter, base DN and attributes come from these
                // unprotected options; host, port, SSL and TLS come from the raw server entry.
                var unprotected = _protector.Unprotect(server).Options;
                var constraints = new LdapConstraints { ReferralFollowing = unprotected.FollowReferrals };
                constraints.setReferralHandler(CreateAuthHandler(unprotected.Credentials.BindDn, unprotected.Credentials.Password));
                connection.Constraints = constraints;
                connection.Connect(server.Host, server.Port);

                _logger.LogTrace("Connected to host {Host}.", server.Host);

                if (server.UseTls)
                {
                    _logger.LogTrace("Starting Tls.");

                    // Started right after connecting and before any bind, so bind passwords travel
                    // over the encrypted channel.
                    connection.StartTls();
                }

                try
                {
                    // A failing or unbound provider-key bind is logged and falls through to the
                    // search path instead of failing this server.
                    if (!string.IsNullOrEmpty(providerKey))
                    {
                        _logger.LogTrace("Binding with providerKey.");

                        try
                        {
                            connection.Bind(providerKey, password);

                            if (connection.Bound)
                            {
                                _logger.LogTrace("User bound.");

                                return Task.FromResult(Result<ClaimsPrincipal>.Success(CreateUser(providerKey, scheme)));

                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogDebug(ex, "Could not bind with providerKey.");
                        }

                        _logger.LogDebug("Could not find user using providerKey, re-searching for user.");
                    }

                    _logger.LogTrace("Binding to server credentials.");

                    // The service bind is needed to search; if it throws, the outer catch records
                    // the error for this server.
                    connection.Bind(unprotected.Credentials.BindDn, unprotected.Credentials.Password);

                    if (!connection.Bound)
                    {
                        throw new Exception("Unable to bind using server credentials.");
                    }

                    _logger.LogTrace("Connection bound.");

                    // SearchFilter is a format string that takes the user name as {0}. For
                    // example, "sAMAccountName={0}" with the user "a*b" yields
                    // "sAMAccountName=a\2ab", so the wildcard cannot widen the match.
                    var filter = string.Format(unprotected.SearchFilter, EscapeFilterValue(userName));

                    if (!filter.StartsWith("(") || !filter.EndsWith(")"))
                    {
                        // Continuing the example, the filter becomes "(sAMAccountName=a\2ab)".
                        filter = $"({filter})";
                    }

                    _logger.LogTrace("Search Filter : " + filter);

                    if (!filter.Contains("objectClass"))
                    {
                        // A class clause is added only when the filter does not already name
                        // objectClass. In the example, an Active Directory server gives
                        // "(&(objectClass=user)(sAMAccountName=a\2ab))".
                        filter = unprotected.Type == LdapServerType.ActiveDirectory ?
                                        $"(&(objectClass=user){filter})" :
                                        $"(&(objectClass=posixAccount){filter})";
                    }

                    // This is a subtree search under BaseDn; passing false for typesOnly returns
                    // attribute values as well as names.
                    var result = connection.Search(unprotected.BaseDn, Novell.Directory.Ldap.LdapConnection.ScopeSub, filter, unprotected.AllAttributes, false);

                    if (!result.HasMore())
                    {
                        throw new Exception("Could not find user.");
                    }

                    _logger.LogTrace("Search result has more.");

                    // Only the first match is used; any further entries are ignored.
                    var user = result.Next();

                    _logger.LogTrace("Search result next.");

                    if (user is null)
                    {
                        throw new Exception("Could not find user.");
                    }

                    _logger.LogTrace("Binding to found user.");

                    // Rebinding as the found DN is what actually verifies the password, and it
                    // leaves the connection bound as the user.
                    connection.Bind(user.Dn, password);

                    if (!connection.Bound)
                    {
                        throw new Exception("Could not bind with user.");
                    }

                    _logger.LogTrace("User bound.");

                    // Passes the user name after any conversion above, not necessarily the name as
                    // entered.
                    return Task.FromResult(Result<ClaimsPrincipal>.Success(CreateUser(user, unprotected, scheme, userName)));
                }
                finally
                {
                    // Runs on every exit from the inner block, including the successful returns,
                    // so TLS is stopped before the connection is disposed.
                    if (server.UseTls)
                    {
                        connection.StopTls();
                    }
                }

            }
            catch (Exception ex)
            {
                // After logging and recording the error, the loop moves on to the next server.
                _logger.LogError(ex, "Failed to login to server '{Server}'.", server.Id);

                errors[server.Id] = ex;
            }
        }

        // With no servers the error dictionary is empty, so this gives a clearer failure than an
        // empty aggregate.
        if (_options.Servers.Any() == false)
        {
            return Task.FromResult(Result<ClaimsPrincipal>.Failure(new Exception("No ldap servers were configured.")));
        }

        // Every configured server failed or was skipped, and each one's exception is carried in
        // the result.
        return Task.FromResult(Result<ClaimsPrincipal>.Failure(new LdapAuthenticationException(errors)));

    }

    #endregion
}
