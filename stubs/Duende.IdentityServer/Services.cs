// Stand-in for Duende.IdentityServer (not served): events, profile, refresh tokens and the sign-in
// pages' interaction with the protocol.
using System.Collections.Concurrent;
using System.Security.Claims;
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Extensions;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Validation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace Duende.IdentityServer.Services
{
    public interface IEventService
    {
        Task RaiseAsync(Event evt);

        bool CanRaiseEventType(EventTypes evtType);
    }

    public interface IEventSink
    {
        Task PersistAsync(Event evt);
    }

    /// <summary>Hands each event whose kind the options turn on to the sink.</summary>
    public class DefaultEventService(IdentityServerOptions options, IHttpContextAccessor context, IEventSink sink, IClock clock) : IEventService
    {
        protected IdentityServerOptions Options { get; } = options;
        protected IHttpContextAccessor Context { get; } = context;
        protected IEventSink Sink { get; } = sink;
        protected IClock Clock { get; } = clock;

        /// <summary>
        /// Sets only TimeStamp and LocalIpAddress before handing the event to the sink; Duende's
        /// DefaultEventService also fills ActivityId, ProcessId and RemoteIpAddress and calls the
        /// event's PrepareAsync first.
        /// </summary>
        public async Task RaiseAsync(Event evt)
        {
            ArgumentNullException.ThrowIfNull(evt);
            if (CanRaiseEvent(evt))
            {
                evt.TimeStamp = Clock.UtcNow.UtcDateTime;
                if (Context?.HttpContext is { } http)
                    evt.LocalIpAddress = http.Connection.LocalIpAddress + ":" + http.Connection.LocalPort;
                await Sink.PersistAsync(evt);
            }
        }

        public bool CanRaiseEventType(EventTypes evtType) => evtType switch
        {
            EventTypes.Success => Options.Events.RaiseSuccessEvents,
            EventTypes.Failure => Options.Events.RaiseFailureEvents,
            EventTypes.Information => Options.Events.RaiseInformationEvents,
            EventTypes.Error => Options.Events.RaiseErrorEvents,
            _ => false,
        };

        protected virtual bool CanRaiseEvent(Event evt) => CanRaiseEventType(evt.EventType);
    }

    public interface IProfileService
    {
        Task GetProfileDataAsync(ProfileDataRequestContext context);

        Task IsActiveAsync(IsActiveContext context);
    }

    public interface IRefreshTokenService
    {
        Task<TokenValidationResult> ValidateRefreshTokenAsync(string token, Client client);

        Task<string> CreateRefreshTokenAsync(ClaimsPrincipal subject, IEnumerable<string> scopes, Client client);
    }

    /// <summary>Keeps refresh tokens in the grant store and checks them on use.</summary>
    public class DefaultRefreshTokenService(IRefreshTokenStore refreshTokenStore, IProfileService profile, IClock clock, PersistentGrantOptions options, ILogger<DefaultRefreshTokenService> logger) : IRefreshTokenService
    {
        protected ILogger Logger { get; } = logger;
        protected IRefreshTokenStore RefreshTokenStore { get; } = refreshTokenStore;
        protected IProfileService Profile { get; } = profile;
        protected IClock Clock { get; } = clock;
        protected PersistentGrantOptions Options { get; } = options;

        /// <summary>
        /// A consumed token is rejected outright and the client's AllowOfflineAccess is never
        /// checked here, whereas Duende rejects a client that no longer allows offline access and
        /// leaves consumed tokens to its AcceptConsumedTokenAsync hook.
        /// </summary>
        public virtual async Task<TokenValidationResult> ValidateRefreshTokenAsync(string tokenHandle, Client client)
        {
            var invalid = new TokenValidationResult { IsError = true, Error = "invalid_grant" };
            var refreshToken = await RefreshTokenStore.GetRefreshTokenAsync(tokenHandle);
            if (refreshToken == null || refreshToken.ConsumedTime != null)
                return invalid;
            if (refreshToken.CreationTime.AddSeconds(refreshToken.Lifetime) < Clock.UtcNow.UtcDateTime)
            {
                await RefreshTokenStore.RemoveRefreshTokenAsync(tokenHandle);
                return invalid;
            }
            if (refreshToken.ClientId != client.ClientId)
                return invalid;

            var active = new IsActiveContext(refreshToken.GetSubject(), client, "RefreshTokenValidation");
            await Profile.IsActiveAsync(active);
            return active.IsActive
                ? new TokenValidationResult { IsError = false, RefreshToken = refreshToken, Client = client }
                : invalid;
        }

        /// <summary>
        /// Lifetime is always AbsoluteRefreshTokenLifetime (2592000 seconds by default), so a
        /// client set to TokenExpiration.Sliding gets no sliding window in this stub, unlike
        /// Duende, which uses SlidingRefreshTokenLifetime capped by the absolute limit for such
        /// clients.
        /// </summary>
        public virtual Task<string> CreateRefreshTokenAsync(ClaimsPrincipal subject, IEnumerable<string> scopes, Client client) =>
            RefreshTokenStore.StoreRefreshTokenAsync(new RefreshToken
            {
                CreationTime = Clock.UtcNow.UtcDateTime,
                Lifetime = client.AbsoluteRefreshTokenLifetime,
                ClientId = client.ClientId,
                SubjectId = subject.GetSubjectId(),
                Subject = subject.Claims.Select(x => new ClaimLite { Type = x.Type, Value = x.Value }).ToList(),
                Scopes = scopes.ToList(),
            });
    }

    public interface IIdentityServerInteractionService
    {
        Task<AuthorizationRequest> GetAuthorizationContextAsync(string returnUrl);

        bool IsValidReturnUrl(string returnUrl);

        Task<ErrorMessage> GetErrorContextAsync(string errorId);

        Task<LogoutRequest> GetLogoutContextAsync(string logoutId);

        Task<string> CreateLogoutContextAsync();

        Task<IEnumerable<Grant>> GetAllUserGrantsAsync();

        Task RevokeUserConsentAsync(string clientId);
    }

    /// <summary>Errors and sign-out requests kept for the pages that show them, by id.</summary>
    public class MessageStore
    {
        private readonly ConcurrentDictionary<string, object> _messages = new();

        public string Write(object message)
        {
            var id = Guid.NewGuid().ToString("N");
            _messages[id] = message;
            return id;
        }

        public T Read<T>(string id) where T : class => id != null && _messages.TryGetValue(id, out var message) ? message as T : null;
    }

    /// <summary>What the sign-in pages ask of the protocol: the request behind a return URL, errors,
    /// sign-out requests and the user's grants.</summary>
    public class DefaultIdentityServerInteractionService(IHttpContextAccessor context, IClientStore clients, IPersistedGrantStore grants, MessageStore messages) : IIdentityServerInteractionService
    {
        public const string AuthorizeCallbackPath = "/connect/authorize/callback";

        /// <summary>
        /// Only parses the query and looks up an enabled client by client_id; Duende runs full
        /// authorize-request validation and returns null on failure, while this stub still returns
        /// a request whose redirect_uri is not registered for the client.
        /// </summary>
        public async Task<AuthorizationRequest> GetAuthorizationContextAsync(string returnUrl)
        {
            if (!IsValidReturnUrl(returnUrl))
                return null;
            var query = QueryHelpers.ParseQuery(new Uri(new Uri("http://localhost"), returnUrl).Query);
            var client = await clients.FindEnabledClientByIdAsync(query.TryGetValue("client_id", out var clientId) ? clientId.ToString() : null);
            return client == null ? null : new AuthorizationRequest
            {
                Client = client,
                RedirectUri = query.TryGetValue("redirect_uri", out var redirectUri) ? redirectUri.ToString() : null,
                LoginHint = query.TryGetValue("login_hint", out var hint) ? hint.ToString() : null,
                Parameters = query.ToDictionary(x => x.Key, x => x.Value.ToString()),
            };
        }

        /// <summary>
        /// Accepts only the callback path followed by a query, whereas Duende also accepts the
        /// authorize endpoint path itself.
        /// </summary>
        public bool IsValidReturnUrl(string returnUrl) =>
            returnUrl != null && returnUrl.StartsWith(AuthorizeCallbackPath + "?", StringComparison.Ordinal);

        public Task<ErrorMessage> GetErrorContextAsync(string errorId) => Task.FromResult(messages.Read<ErrorMessage>(errorId));

        public Task<LogoutRequest> GetLogoutContextAsync(string logoutId)
        {
            var request = messages.Read<LogoutRequest>(logoutId);
            if (request == null)
            {
                var user = context.HttpContext?.User;
                request = new LogoutRequest { SubjectId = user.IsAuthenticated() ? user.GetSubjectId() : null };
            }
            return Task.FromResult(request);
        }

        public Task<string> CreateLogoutContextAsync()
        {
            var user = context.HttpContext?.User;
            return Task.FromResult(user.IsAuthenticated() ? messages.Write(new LogoutRequest { SubjectId = user.GetSubjectId() }) : null);
        }

        /// <summary>
        /// Scopes come from splitting each stored Description on spaces, whereas Duende reads them
        /// from the stored grant data.
        /// </summary>
        public async Task<IEnumerable<Grant>> GetAllUserGrantsAsync()
        {
            var user = context.HttpContext?.User;
            if (!user.IsAuthenticated())
                return [];
            var stored = await grants.GetAllAsync(user.GetSubjectId());
            return stored.GroupBy(x => x.ClientId).Select(x => new Grant
            {
                SubjectId = user.GetSubjectId(),
                ClientId = x.Key,
                Description = x.First().Description,
                Scopes = x.SelectMany(g => (g.Description ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries)).Distinct().ToList(),
                CreationTime = x.Min(g => g.CreationTime),
                Expiration = x.Max(g => g.Expiration),
            }).ToList();
        }

        public async Task RevokeUserConsentAsync(string clientId)
        {
            var user = context.HttpContext?.User;
            if (user.IsAuthenticated())
                await grants.RemoveAllAsync(user.GetSubjectId(), clientId);
        }
    }
}

namespace Duende.IdentityServer.ResponseHandling
{
    public interface IIntrospectionResponseGenerator
    {
        Task<Dictionary<string, object>> ProcessAsync(IntrospectionRequestValidationResult validationResult);
    }

    /// <summary>The introspection response: active, the token's claims and its scopes of the API.</summary>
    public class IntrospectionResponseGenerator(Services.IEventService events, ILogger<IntrospectionResponseGenerator> logger) : IIntrospectionResponseGenerator
    {
        protected Services.IEventService Events { get; } = events;
        protected ILogger Logger { get; } = logger;

        /// <summary>
        /// An inactive token or one without the API's scopes gives active false and raises no event
        /// here, whereas Duende raises a TokenIntrospectionFailureEvent in both cases.
        /// </summary>
        public virtual async Task<Dictionary<string, object>> ProcessAsync(IntrospectionRequestValidationResult validationResult)
        {
            if (!validationResult.IsActive || !await AreExpectedScopesPresentAsync(validationResult))
                return new Dictionary<string, object> { ["active"] = false };
            var response = validationResult.Claims.Where(x => x.Type != "scope").GroupBy(x => x.Type)
                .ToDictionary(x => x.Key, x => x.Count() == 1 ? (object)x.First().Value : x.Select(c => c.Value).ToList());
            response["active"] = true;
            response["scope"] = string.Join(" ", validationResult.Claims.Where(x => x.Type == "scope" && validationResult.Api.Scopes.Contains(x.Value)).Select(x => x.Value));
            await Events.RaiseAsync(new TokenIntrospectionSuccessEvent(validationResult));
            return response;
        }

        protected virtual Task<bool> AreExpectedScopesPresentAsync(IntrospectionRequestValidationResult validationResult) =>
            Task.FromResult(validationResult.Claims.Any(x => x.Type == "scope" && validationResult.Api.Scopes.Contains(x.Value)));
    }
}

namespace Duende.IdentityServer.AspNetIdentity
{
    using Microsoft.AspNetCore.Identity;

    /// <summary>The user's claims from ASP.NET Core Identity; a user that is missing or locked out is
    /// not active.</summary>
    public class ProfileService<TUser> : Services.IProfileService where TUser : class
    {
        public ProfileService(UserManager<TUser> userManager, IUserClaimsPrincipalFactory<TUser> claimsFactory)
        {
            UserManager = userManager;
            ClaimsFactory = claimsFactory;
        }

        public ProfileService(UserManager<TUser> userManager, IUserClaimsPrincipalFactory<TUser> claimsFactory, ILogger logger) : this(userManager, claimsFactory)
        {
            Logger = logger;
        }

        protected UserManager<TUser> UserManager { get; }
        protected IUserClaimsPrincipalFactory<TUser> ClaimsFactory { get; }
        protected ILogger Logger { get; }

        public virtual async Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            var user = await UserManager.FindByIdAsync(context.Subject.GetSubjectId());
            if (user != null)
                context.AddRequestedClaims((await ClaimsFactory.CreateAsync(user)).Claims);
        }

        public virtual async Task IsActiveAsync(IsActiveContext context)
        {
            var user = await UserManager.FindByIdAsync(context.Subject.GetSubjectId());
            context.IsActive = user != null && !await UserManager.IsLockedOutAsync(user);
        }
    }
}
