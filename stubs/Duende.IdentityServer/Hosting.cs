// Stand-in for Duende.IdentityServer (not served): registration, the signing key and the protocol
// endpoints (discovery and keys, authorize, token, userinfo, introspection, revocation and
// end-session), each running through the services registered for it.
using System.Collections.Specialized;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Duende.IdentityServer;
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Stores;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Extensions;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.ResponseHandling;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Stores.Serialization;
using Duende.IdentityServer.Validation;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using TokenValidationResult = Duende.IdentityServer.Validation.TokenValidationResult;

namespace Duende.IdentityServer.Hosting
{
    /// <summary>The key tokens are signed with.</summary>
    public class SigningKey(X509Certificate2 certificate, string algorithm)
    {
        /// <summary>
        /// Registers the server's services and serves its protocol endpoints. The middleware
        /// matches the request path and hands it to Endpoints, which checks clients and requests
        /// through the registered stores and validators. It issues JWTs through TokenService,
        /// signed with the one registered SigningKey, and answers with JSON or with redirects to
        /// the configured sign-in, error and logout pages, passing messages through MessageStore.
        /// Authorization codes are stored at authorize and removed on their first redemption at the
        /// token endpoint.
        /// </summary>
        public X509SecurityKey Key { get; } = new(certificate) { KeyId = certificate.Thumbprint };
        public string Algorithm { get; } = algorithm;
        public SigningCredentials Credentials => new(Key, Algorithm);
    }

    /// <summary>Creates and validates the JWTs of this server.</summary>
    public class TokenService(IHttpContextAccessor context, IdentityServerOptions options, SigningKey key, IClock clock, IClientStore clients) : ITokenValidator
    {
        private readonly JsonWebTokenHandler _handler = new() { SetDefaultTimesOnTokenCreation = false };

        public string Issuer
        {
            get
            {
                if (!string.IsNullOrEmpty(options.IssuerUri))
                    return options.IssuerUri;
                var request = context.HttpContext.Request;
                // The library lower-cases a derived issuer by default; this stub keeps the
                // request's casing.
                return $"{request.Scheme}://{request.Host}{request.PathBase}".TrimEnd('/');
            }
        }

        public string Create(IEnumerable<Claim> claims, int lifetime, string type = "JWT")
        {
            var now = clock.UtcNow;
            return _handler.CreateToken(new SecurityTokenDescriptor
            {
                Issuer = Issuer,
                Subject = new ClaimsIdentity(claims),
                IssuedAt = now.UtcDateTime,
                NotBefore = now.UtcDateTime,
                Expires = now.UtcDateTime.AddSeconds(lifetime),
                SigningCredentials = key.Credentials,
                TokenType = type,
            });
        }

        public async Task<TokenValidationResult> ValidateAccessTokenAsync(string token, string expectedScope = null)
        {
            var result = await _handler.ValidateTokenAsync(token, new TokenValidationParameters
            {
                ValidIssuer = Issuer,
                ValidateAudience = false,
                IssuerSigningKey = key.Key,
                ClockSkew = TimeSpan.Zero,
                ValidTypes = ["at+jwt"],
            });
            if (!result.IsValid)
                return new TokenValidationResult { IsError = true, Error = "invalid_token" };
            var claims = result.ClaimsIdentity.Claims.ToList();
            if (expectedScope != null && !claims.Any(x => x.Type == "scope" && x.Value == expectedScope))
                return new TokenValidationResult { IsError = true, Error = "insufficient_scope" };
            return new TokenValidationResult
            {
                IsError = false,
                Claims = claims,
                Jwt = token,
                Client = await clients.FindEnabledClientByIdAsync(claims.FirstOrDefault(x => x.Type == "client_id")?.Value),
            };
        }

        public async Task<TokenValidationResult> ValidateIdentityTokenAsync(string token, string clientId = null, bool validateLifetime = true)
        {
            var result = await _handler.ValidateTokenAsync(token, new TokenValidationParameters
            {
                ValidIssuer = Issuer,
                ValidAudience = clientId,
                ValidateAudience = clientId != null,
                ValidateLifetime = validateLifetime,
                IssuerSigningKey = key.Key,
            });
            return result.IsValid
                ? new TokenValidationResult { IsError = false, Claims = result.ClaimsIdentity.Claims.ToList(), Jwt = token }
                : new TokenValidationResult { IsError = true, Error = "invalid_token" };
        }

        public JsonWebKey Jwk()
        {
            var jwk = JsonWebKeyConverter.ConvertFromX509SecurityKey(key.Key, true);
            jwk.Use = "sig";
            jwk.Alg = key.Algorithm;
            return jwk;
        }
    }

    /// <summary>The protocol endpoints.</summary>
    public class IdentityServerMiddleware(RequestDelegate next)
    {
        public async Task InvokeAsync(HttpContext context)
        {
            var path = context.Request.Path.Value?.TrimEnd('/').ToLowerInvariant();
            var endpoints = context.RequestServices.GetRequiredService<Endpoints>();
            // Only these paths are served; the library also serves other endpoints, such as device
            // authorization and check-session.
            Task handled = path switch
            {
                "/.well-known/openid-configuration" => endpoints.DiscoveryAsync(context),
                "/.well-known/openid-configuration/jwks" => endpoints.KeysAsync(context),
                "/connect/authorize" or DefaultIdentityServerInteractionService.AuthorizeCallbackPath => endpoints.AuthorizeAsync(context),
                "/connect/token" => endpoints.TokenAsync(context),
                "/connect/userinfo" => endpoints.UserInfoAsync(context),
                "/connect/introspect" => endpoints.IntrospectAsync(context),
                "/connect/revocation" => endpoints.RevokeAsync(context),
                "/connect/endsession" => endpoints.EndSessionAsync(context),
                _ => null,
            };
            await (handled ?? next(context));
        }
    }

    public class Endpoints(
        IdentityServerOptions options,
        TokenService tokens,
        IClientStore clients,
        IResourceStore resources,
        IClientSecretValidator clientValidator,
        IRedirectUriValidator redirectUris,
        IProfileService profile,
        IRefreshTokenService refreshTokens,
        IRefreshTokenStore refreshTokenStore,
        AuthorizationCodeStore codes,
        IIntrospectionRequestValidator introspectionValidator,
        IIntrospectionResponseGenerator introspectionResponse,
        ISecretsListParser secretParser,
        ISecretsListValidator secretValidator,
        IEventService events,
        MessageStore messages,
        IClock clock)
    {
        public Task DiscoveryAsync(HttpContext context)
        {
            var issuer = tokens.Issuer;
            // The signing algorithm listed here is fixed at RS256 whatever the registered key
            // uses, whereas the library lists the algorithms of its registered keys.
            return Json(context, new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["jwks_uri"] = issuer + "/.well-known/openid-configuration/jwks",
                ["authorization_endpoint"] = issuer + "/connect/authorize",
                ["token_endpoint"] = issuer + "/connect/token",
                ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                ["end_session_endpoint"] = issuer + "/connect/endsession",
                ["revocation_endpoint"] = issuer + "/connect/revocation",
                ["introspection_endpoint"] = issuer + "/connect/introspect",
                ["grant_types_supported"] = new[] { GrantType.AuthorizationCode, GrantType.ClientCredentials, GrantType.RefreshToken },
                ["response_types_supported"] = new[] { "code" },
                ["response_modes_supported"] = new[] { "query" },
                ["token_endpoint_auth_methods_supported"] = new[] { "client_secret_basic", "client_secret_post" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["code_challenge_methods_supported"] = new[] { "plain", "S256" },
            });
        }

        public Task KeysAsync(HttpContext context) => Json(context, new { keys = new[] { tokens.Jwk() } });

        /// <summary>A signed-in user gets a code at a registered redirect URI; anyone else goes to the
        /// sign-in page and back here.</summary>
        public async Task AuthorizeAsync(HttpContext context)
        {
            var query = context.Request.Query;
            var client = await clients.FindEnabledClientByIdAsync(query["client_id"]);
            var redirectUri = query["redirect_uri"].ToString();
            if (client == null || string.IsNullOrEmpty(redirectUri) || !await redirectUris.IsRedirectUriValidAsync(redirectUri, client))
            {
                context.Response.Redirect($"{options.UserInteraction.ErrorUrl}?{options.UserInteraction.ErrorIdParameter}=" +
                    messages.Write(new ErrorMessage { Error = client == null ? "unauthorized_client" : "invalid_request", ErrorDescription = client == null ? "Unknown client" : "Invalid redirect_uri", ClientId = query["client_id"] }));
                return;
            }

            string ErrorAt(string error) => QueryHelpers.AddQueryString(redirectUri, new Dictionary<string, string> { ["error"] = error, ["state"] = query["state"] });
            var scopes = query["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (query["response_type"] != "code" || !client.AllowedGrantTypes.Contains(GrantType.AuthorizationCode))
            {
                context.Response.Redirect(ErrorAt("unsupported_response_type"));
                return;
            }
            if (scopes.Any(x => !IsAllowedScope(client, x)))
            {
                context.Response.Redirect(ErrorAt("invalid_scope"));
                return;
            }
            if (client.RequirePkce && string.IsNullOrEmpty(query["code_challenge"]))
            {
                context.Response.Redirect(ErrorAt("invalid_request"));
                return;
            }

            var user = (await context.AuthenticateAsync(IdentityConstants.ApplicationScheme)).Principal;
            if (user?.Identity?.IsAuthenticated != true || query["prompt"] == "login" && context.Request.Path != DefaultIdentityServerInteractionService.AuthorizeCallbackPath)
            {
                if (query["prompt"] == "none")
                {
                    context.Response.Redirect(ErrorAt("login_required"));
                    return;
                }
                var returnUrl = DefaultIdentityServerInteractionService.AuthorizeCallbackPath + QueryString.Create(query.Where(x => x.Key != "prompt").ToDictionary(x => x.Key, x => x.Value.ToString()));
                context.Response.Redirect(QueryHelpers.AddQueryString(options.UserInteraction.LoginUrl, options.UserInteraction.LoginReturnUrlParameter, returnUrl));
                return;
            }

            // The code is issued without a consent step; the library first sends users of clients
            // that require consent to the consent page.
            var code = await codes.StoreAuthorizationCodeAsync(new AuthorizationCode
            {
                CreationTime = clock.UtcNow.UtcDateTime,
                Lifetime = client.AuthorizationCodeLifetime,
                ClientId = client.ClientId,
                RedirectUri = redirectUri,
                CodeChallenge = query["code_challenge"],
                CodeChallengeMethod = query["code_challenge_method"],
                Nonce = query["nonce"],
                Scopes = scopes.ToList(),
                Subject = user.Claims.Select(x => new ClaimLite { Type = x.Type, Value = x.Value }).ToList(),
            });
            context.Response.Redirect(QueryHelpers.AddQueryString(redirectUri, new Dictionary<string, string> { ["code"] = code, ["state"] = query["state"], ["scope"] = string.Join(" ", scopes) }));
        }

        public async Task TokenAsync(HttpContext context)
        {
            if (!HttpMethods.IsPost(context.Request.Method) || !context.Request.HasFormContentType)
            {
                // Rejections here raise no event, whereas the library's token endpoint raises a
                // token-issued failure event for each rejected request.
                await Error(context, "invalid_request");
                return;
            }
            var client = await clientValidator.ValidateAsync(context);
            if (client.IsError)
            {
                await Error(context, "invalid_client", StatusCodes.Status401Unauthorized);
                return;
            }

            var form = await context.Request.ReadFormAsync();
            var grantType = form["grant_type"].ToString();
            if (!client.Client.AllowedGrantTypes.Contains(grantType) && !(grantType == GrantType.RefreshToken && client.Client.AllowOfflineAccess))
            {
                await Error(context, "unsupported_grant_type");
                return;
            }

            switch (grantType)
            {
                case GrantType.ClientCredentials:
                    var scopes = form["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (scopes.Length == 0)
                        scopes = client.Client.AllowedScopes.Where(x => x != "openid" && x != "offline_access").ToArray();
                    if (scopes.Any(x => !IsAllowedScope(client.Client, x) || x == "openid" || x == "offline_access"))
                    {
                        await Error(context, "invalid_scope");
                        return;
                    }
                    await IssueAsync(context, client.Client, null, scopes, grantType, null);
                    return;

                case GrantType.AuthorizationCode:
                    var code = await codes.GetAuthorizationCodeAsync(form["code"]);
                    if (code != null)
                        await codes.RemoveAuthorizationCodeAsync(form["code"]);
                    if (code == null || code.ClientId != client.Client.ClientId || code.RedirectUri != form["redirect_uri"]
                        || code.CreationTime.AddSeconds(code.Lifetime) < clock.UtcNow.UtcDateTime || !ProofKeyMatches(code, form["code_verifier"]))
                    {
                        await Error(context, "invalid_grant");
                        return;
                    }
                    await IssueAsync(context, client.Client, Subject(code.Subject), code.Scopes, grantType, code.Nonce);
                    return;

                case GrantType.RefreshToken:
                    var handle = form["refresh_token"].ToString();
                    var refresh = await refreshTokens.ValidateRefreshTokenAsync(handle, client.Client);
                    if (refresh.IsError)
                    {
                        await Error(context, "invalid_grant");
                        return;
                    }
                    if (client.Client.RefreshTokenUsage == TokenUsage.OneTimeOnly)
                        await refreshTokenStore.RemoveRefreshTokenAsync(handle);
                    await IssueAsync(context, client.Client, refresh.RefreshToken.GetSubject(), refresh.RefreshToken.Scopes, grantType, null,
                        client.Client.RefreshTokenUsage == TokenUsage.OneTimeOnly ? null : handle);
                    return;

                // Only the three grants above are served; the library also serves others, such as
                // the password and device-code grants and extension grants.
                default:
                    await Error(context, "unsupported_grant_type");
                    return;
            }
        }

        public async Task UserInfoAsync(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
            var result = token == null ? null : await tokens.ValidateAccessTokenAsync(token, "openid");
            if (result == null || result.IsError)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                context.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
                return;
            }
            var subject = new ClaimsPrincipal(new ClaimsIdentity(result.Claims, "token"));
            var scopes = result.Claims.Where(x => x.Type == "scope").Select(x => x.Value).ToList();
            var identity = await resources.FindIdentityResourcesByScopeNameAsync(scopes);
            var request = new ProfileDataRequestContext(subject, result.Client, "UserInfoEndpoint", identity.SelectMany(x => x.UserClaims).Distinct().ToList());
            await profile.GetProfileDataAsync(request);
            var claims = request.IssuedClaims.Where(x => x.Type != "sub").Append(new Claim("sub", subject.GetSubjectId()));
            await Json(context, claims.GroupBy(x => x.Type).ToDictionary(x => x.Key, x => x.Count() == 1 ? (object)x.First().Value : x.Select(c => c.Value).ToArray()));
        }

        /// <summary>The API authenticates with its name and secret; the project's validator and
        /// response generator decide the answer.</summary>
        public async Task IntrospectAsync(HttpContext context)
        {
            var parsed = await secretParser.ParseAsync(context);
            var api = parsed == null ? null : (await resources.FindApiResourcesByNameAsync([parsed.Id])).FirstOrDefault();
            if (api == null || !(await secretValidator.ValidateAsync(api.ApiSecrets, parsed)).Success)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            var form = await context.Request.ReadFormAsync();
            var parameters = new NameValueCollection();
            foreach (var field in form)
                parameters.Add(field.Key, field.Value);
            var result = await introspectionValidator.ValidateAsync(new IntrospectionRequestValidationContext { Parameters = parameters, Api = api });
            if (result.IsError)
            {
                await Error(context, result.Error);
                return;
            }
            await Json(context, await introspectionResponse.ProcessAsync(result));
        }

        /// <summary>Refresh tokens are removed from the store; access tokens are self-contained and
        /// stay valid until they expire.</summary>
        public async Task RevokeAsync(HttpContext context)
        {
            var client = await clientValidator.ValidateAsync(context);
            if (client.IsError)
            {
                await Error(context, "invalid_client", StatusCodes.Status401Unauthorized);
                return;
            }
            var handle = (await context.Request.ReadFormAsync())["token"].ToString();
            var refresh = await refreshTokenStore.GetRefreshTokenAsync(handle);
            if (refresh?.ClientId == client.Client.ClientId)
                await refreshTokenStore.RemoveRefreshTokenAsync(handle);
            context.Response.StatusCode = StatusCodes.Status200OK;
        }

        public async Task EndSessionAsync(HttpContext context)
        {
            var query = context.Request.Query;
            var request = new LogoutRequest();
            foreach (var parameter in query)
                request.Parameters.Add(parameter.Key, parameter.Value);
            var hint = query["id_token_hint"].ToString();
            if (!string.IsNullOrEmpty(hint))
            {
                var idToken = await tokens.ValidateIdentityTokenAsync(hint, validateLifetime: false);
                var client = idToken.IsError ? null : await clients.FindEnabledClientByIdAsync(idToken.Claims.FirstOrDefault(x => x.Type == "aud")?.Value);
                if (client != null)
                {
                    request.ClientId = client.ClientId;
                    request.ClientName = client.ClientName;
                    request.SubjectId = idToken.Claims.FirstOrDefault(x => x.Type == "sub")?.Value;
                    var postLogout = query["post_logout_redirect_uri"].ToString();
                    if (!string.IsNullOrEmpty(postLogout) && await redirectUris.IsPostLogoutRedirectUriValidAsync(postLogout, client))
                        request.PostLogoutRedirectUri = string.IsNullOrEmpty(query["state"]) ? postLogout : QueryHelpers.AddQueryString(postLogout, "state", query["state"]);
                    request.ShowSignoutPrompt = false;
                }
            }
            context.Response.Redirect($"{options.UserInteraction.LogoutUrl}?{options.UserInteraction.LogoutIdParameter}={messages.Write(request)}");
        }

        private async Task IssueAsync(HttpContext context, Client client, ClaimsPrincipal subject, IEnumerable<string> scopes, string grantType, string nonce, string refreshHandle = null)
        {
            var scopeList = scopes.ToList();
            var apiResources = (await resources.FindApiResourcesByScopeNameAsync(scopeList)).ToList();
            var apiScopes = (await resources.FindApiScopesByNameAsync(scopeList)).ToList();
            var claims = new List<Claim> { new("client_id", client.ClientId), new("jti", Guid.NewGuid().ToString("N")) };
            claims.AddRange(apiResources.Select(x => new Claim("aud", x.Name)));
            claims.AddRange(scopeList.Select(x => new Claim("scope", x)));
            if (subject == null || client.AlwaysSendClientClaims)
                claims.AddRange(client.Claims.Select(x => new Claim(client.ClientClaimsPrefix + x.Type, x.Value)));

            if (subject != null)
            {
                claims.Add(new Claim("sub", subject.GetSubjectId()));
                claims.AddRange(SignInClaims(subject));
                var requested = apiResources.SelectMany(x => x.UserClaims).Concat(apiScopes.SelectMany(x => x.UserClaims)).Distinct().ToList();
                var request = new ProfileDataRequestContext(subject, client, "ClaimsProviderAccessToken", requested);
                await profile.GetProfileDataAsync(request);
                claims.AddRange(request.IssuedClaims.Where(x => !claims.Any(c => c.Type == x.Type && c.Value == x.Value)));
            }

            var response = new Dictionary<string, object>
            {
                ["access_token"] = tokens.Create(claims, client.AccessTokenLifetime, "at+jwt"),
                ["token_type"] = "Bearer",
                ["expires_in"] = client.AccessTokenLifetime,
                ["scope"] = string.Join(" ", scopeList),
            };

            if (subject != null && scopeList.Contains("openid"))
            {
                var identity = await resources.FindIdentityResourcesByScopeNameAsync(scopeList);
                var request = new ProfileDataRequestContext(subject, client, "ClaimsProviderIdentityToken",
                    client.AlwaysIncludeUserClaimsInIdToken ? identity.SelectMany(x => x.UserClaims).Distinct().ToList() : ["sub"]);
                await profile.GetProfileDataAsync(request);
                var idClaims = new List<Claim> { new("sub", subject.GetSubjectId()), new("aud", client.ClientId) };
                if (!string.IsNullOrEmpty(nonce))
                    idClaims.Add(new Claim("nonce", nonce));
                idClaims.AddRange(SignInClaims(subject));
                idClaims.AddRange(request.IssuedClaims.Where(x => x.Type != "sub"));
                response["id_token"] = tokens.Create(idClaims, client.IdentityTokenLifetime);
            }

            if (subject != null && scopeList.Contains("offline_access") && client.AllowOfflineAccess)
                response["refresh_token"] = refreshHandle ?? await refreshTokens.CreateRefreshTokenAsync(subject, scopeList, client);

            await events.RaiseAsync(new TokenIssuedSuccessEvent(client.ClientId, grantType, subject?.GetSubjectId()));
            await Json(context, response);
        }

        /// <summary>The first of each claim the sign-in recorded: when, where and how.</summary>
        private static IEnumerable<Claim> SignInClaims(ClaimsPrincipal subject) =>
            new[] { "auth_time", "idp", "amr" }.SelectMany(type => subject.FindAll(type).Take(1));

        private static bool IsAllowedScope(Client client, string scope) =>
            client.AllowedScopes.Contains(scope) || scope == "offline_access" && client.AllowOfflineAccess;

        private static bool ProofKeyMatches(AuthorizationCode code, string verifier)
        {
            if (string.IsNullOrEmpty(code.CodeChallenge))
                return true;
            if (string.IsNullOrEmpty(verifier))
                return false;
            // A plain challenge is accepted here for any client; the library refuses it unless the
            // client allows plain-text PKCE.
            var expected = code.CodeChallengeMethod == "S256"
                ? WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
                : verifier;
            return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(code.CodeChallenge));
        }

        private static ClaimsPrincipal Subject(IEnumerable<ClaimLite> claims) =>
            new(new ClaimsIdentity(claims.Select(x => new Claim(x.Type, x.Value)), "code"));

        private static Task Error(HttpContext context, string error, int status = StatusCodes.Status400BadRequest)
        {
            context.Response.StatusCode = status;
            return Json(context, new { error }, status);
        }

        private static async Task Json(HttpContext context, object value, int status = StatusCodes.Status200OK)
        {
            context.Response.StatusCode = status;
            context.Response.Headers.CacheControl = "no-store";
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonSerializer.Serialize(value));
        }
    }
}

namespace Duende.IdentityServer.EntityFramework.Options
{
    public class ConfigurationStoreOptions
    {
        public Action<DbContextOptionsBuilder> ConfigureDbContext { get; set; }
    }

    public class OperationalStoreOptions
    {
        public Action<DbContextOptionsBuilder> ConfigureDbContext { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using Duende.IdentityServer.EntityFramework.Options;
    using Duende.IdentityServer.Hosting;

    public interface IIdentityServerBuilder
    {
        IServiceCollection Services { get; }
    }

    public class IdentityServerBuilder(IServiceCollection services) : IIdentityServerBuilder
    {
        public IServiceCollection Services { get; } = services;
    }

    public static class IdentityServerServiceCollectionExtensions
    {
        /// <summary>The protocol's services; the project's own replace them when registered after.</summary>
        public static IIdentityServerBuilder AddIdentityServer(this IServiceCollection services, Action<IdentityServerOptions> setup = null)
        {
            var options = new IdentityServerOptions();
            setup?.Invoke(options);
            services.AddSingleton(options);
            services.AddHttpContextAccessor();
            services.TryAddSingleton<IClock, DefaultClock>();
            services.TryAddSingleton<MessageStore>();
            services.TryAddSingleton(new PersistentGrantOptions());
            services.TryAddSingleton<IPersistentGrantSerializer, PersistentGrantSerializer>();
            services.TryAddTransient<IEventService, DefaultEventService>();
            services.TryAddTransient<ISecretsListParser, SecretParser>();
            services.TryAddTransient<ISecretsListValidator, SecretValidator>();
            services.TryAddTransient<IClientSecretValidator, ClientSecretValidator>();
            services.TryAddTransient<IRedirectUriValidator, StrictRedirectUriValidator>();
            services.TryAddTransient<TokenService>();
            services.TryAddTransient<ITokenValidator>(provider => provider.GetRequiredService<TokenService>());
            services.TryAddTransient<IRefreshTokenStore, DefaultRefreshTokenStore>();
            services.TryAddTransient<IRefreshTokenService, DefaultRefreshTokenService>();
            services.TryAddTransient<AuthorizationCodeStore>();
            services.TryAddTransient<IIdentityServerInteractionService, DefaultIdentityServerInteractionService>();
            services.TryAddTransient<IIntrospectionResponseGenerator, IntrospectionResponseGenerator>();
            services.TryAddTransient<Endpoints>();
            return new IdentityServerBuilder(services);
        }

        public static IIdentityServerBuilder AddSigningCredential(this IIdentityServerBuilder builder, X509Certificate2 certificate, string signingAlgorithm)
        {
            builder.Services.AddSingleton(new SigningKey(certificate, signingAlgorithm));
            return builder;
        }

        public static IIdentityServerBuilder AddConfigurationStore(this IIdentityServerBuilder builder, Action<ConfigurationStoreOptions> setup)
        {
            var options = new ConfigurationStoreOptions();
            setup(options);
            builder.Services.AddDbContext<ConfigurationDbContext>(x => options.ConfigureDbContext?.Invoke(x));
            builder.Services.AddTransient<IClientStore, ClientStore>();
            builder.Services.AddTransient<IResourceStore, ResourceStore>();
            return builder;
        }

        public static IIdentityServerBuilder AddOperationalStore(this IIdentityServerBuilder builder, Action<OperationalStoreOptions> setup)
        {
            var options = new OperationalStoreOptions();
            setup(options);
            builder.Services.AddDbContext<PersistedGrantDbContext>(x => options.ConfigureDbContext?.Invoke(x));
            builder.Services.AddTransient<IPersistedGrantStore, PersistedGrantStore>();
            return builder;
        }

        /// <summary>
        /// The user's profile from ASP.NET Core Identity; a sign-in to its cookie records the
        /// identity provider (the external scheme, else local), the time and the method.
        /// </summary>
        public static IIdentityServerBuilder AddAspNetIdentity<TUser>(this IIdentityServerBuilder builder) where TUser : class
        {
            builder.Services.TryAddTransient<IProfileService, Duende.IdentityServer.AspNetIdentity.ProfileService<TUser>>();
            // The framework's external sign-in cookie is ASP.NET Core Identity's.
            builder.Services.AddAuthentication().AddPolicyScheme(IdentityServerConstants.ExternalCookieAuthenticationScheme, null,
                options => options.ForwardDefault = IdentityConstants.ExternalScheme);
            builder.Services.PostConfigure<Microsoft.AspNetCore.Authentication.Cookies.CookieAuthenticationOptions>(IdentityConstants.ApplicationScheme, options =>
            {
                var signingIn = options.Events.OnSigningIn;
                options.Events.OnSigningIn = context =>
                {
                    var identity = (ClaimsIdentity)context.Principal!.Identity!;
                    var method = identity.FindFirst(ClaimTypes.AuthenticationMethod)?.Value;
                    if (!identity.HasClaim(x => x.Type == "idp"))
                        identity.AddClaim(new Claim("idp", method ?? IdentityServerConstants.LocalIdentityProvider));
                    if (!identity.HasClaim(x => x.Type == "auth_time"))
                        identity.AddClaim(new Claim("auth_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), ClaimValueTypes.Integer64));
                    if (!identity.HasClaim(x => x.Type == "amr"))
                        identity.AddClaim(new Claim("amr", method == null ? "pwd" : "external"));
                    return signingIn(context);
                };
            });
            return builder;
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class IdentityServerApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseIdentityServer(this IApplicationBuilder app) =>
            app.UseMiddleware<Duende.IdentityServer.Hosting.IdentityServerMiddleware>();
    }
}
