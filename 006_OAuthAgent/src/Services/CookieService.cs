/*
 * Turns OAuth tokens and login state into encrypted cookies on the response, reads and decrypts
 * them from the request, and deletes them again. Structured values are serialized before
 * encryption and deserialized after decryption; plain token strings go straight to the encryptor,
 * always with the configured EncryptionKey. Most cookies are written and deleted with the shared
 * _options.Cookie settings. The identity token cookie is written at the longest path prefix shared
 * by the claims, logout and login bridge routes, computed per request through LinkGenerator. It is
 * deleted at every path it may have been written under. The only state is the injected services
 * and the options snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;
using OAuthAgent.Configuration;
using OAuthAgent.Extensions;
using OAuthAgent.Services.Encryption;
using Core.Serialization;

namespace OAuthAgent.Services
{
  ///<summary>
  ///    Service class for creating and managing cookies for storing the OAuth tokens.
  ///</summary>
  public class CookieService : ICookieService
  {
    private readonly ICookieEncryptor _encryptor;
    private readonly ISerializer _serializer;
    private readonly IHttpContextAccessor _contextAccessor;
    private readonly LinkGenerator _linkGenerator;
    private readonly OAuthAgentOptions _options;

    ///<summary>
    ///    Initializes a new instance of the <see cref="CookieService" /> class.
    ///</summary>
    public CookieService(
        IOptionsSnapshot<OAuthAgentOptions> optionsAccessor,
        ICookieEncryptor encryptor,
        ISerializer serializer,
        IHttpContextAccessor contextAccessor,
        LinkGenerator linkGenerator)
    {
      // A null accessor and a null Value both end up here as null, and both are reported against
      // optionsAccessor.
      var options = optionsAccessor?.Value;
      if (options == null)
      {
        throw new ArgumentNullException(nameof(optionsAccessor));
      }

      _options = options;
      _encryptor = encryptor ?? throw new ArgumentNullException(nameof(encryptor));
      _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
      _contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
      _linkGenerator = linkGenerator ?? throw new ArgumentNullException(nameof(linkGenerator));
    }

    ///<inheritDoc />
    public async Task<string> CreateEncryptedCookieAsync<T>(T value)
    {
      // Serialization runs before encryption; DecryptCookieValueAsync<T> undoes these steps in the
      // reverse order.
      var json = await _serializer.SerializeAsync(value);
      return _encryptor.Encrypt(_options.EncryptionKey, json);
    }

    ///<inheritDoc />
    public Task<string> DecryptCookieValueAsync(string cookieValue)
    {
      // An empty string is rejected the same way as null, with ArgumentNullException.
      if (string.IsNullOrEmpty(cookieValue))
      {
        throw new ArgumentNullException(nameof(cookieValue));
      }

      // Decryption is synchronous, so its result is wrapped in an already completed task.
      return Task.FromResult(_encryptor.Decrypt(_options.EncryptionKey, cookieValue));
    }

    ///<inheritDoc />
    public async Task<T> DecryptCookieValueAsync<T>(string cookieValue)
    {
      // Going through the string overload keeps its empty-value check before deserializing.
      var json = await DecryptCookieValueAsync(cookieValue);
      return await _serializer.DeserializeAsync<T>(json);
    }

    ///<inheritDoc />
    public Task<string> GetAccessTokenFromCookieAsync(HttpContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      return GetTokenAsync(context, _options.AccessCookieName());
    }

    ///<inheritDoc />
    public Task<string> GetRefreshTokenFromCookieAsync(HttpContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      // The refresh token lives under AuthCookieName, the same name SaveRefreshTokenCookieAsync
      // writes to.
      return GetTokenAsync(context, _options.AuthCookieName());
    }

    ///<inheritDoc />
    public Task<string> GetIdentityTokenFromCookieAsync(HttpContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      return GetTokenAsync(context, _options.IdentityCookieName());
    }

    // Reads a cookie and decrypts it, returns null if the cookie does not exist.
    protected Task<string> GetTokenAsync(HttpContext context, string cookieName)
    {
      // A missing cookie gives null instead of an error. A cookie that is present but empty still
      // reaches DecryptCookieValueAsync, which throws.
      if (context.Request.Cookies.TryGetValue(cookieName, out string cookieValue))
      {
        return DecryptCookieValueAsync(cookieValue);
      }

      return Task.FromResult<string>(null);
    }

    ///<inheritDoc />
    public Task SaveAccessTokenCookieAsync(HttpContext context, string accessToken)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      // The access token is required, unlike the refresh, identity and antiforgery tokens, whose
      // blank values are silently skipped.
      if (string.IsNullOrWhiteSpace(accessToken))
      {
        throw new ArgumentNullException(nameof(accessToken));
      }

      var cookieValue = _encryptor.Encrypt(_options.EncryptionKey, accessToken);
      return SaveTokenAsync(context, _options.AccessCookieName(), cookieValue);
    }

    ///<inheritdoc />
    public Task SaveRefreshTokenCookieAsync(HttpContext context, string refreshToken)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      if (string.IsNullOrWhiteSpace(refreshToken))
      {
        // A blank refresh token writes nothing, so any refresh cookie the browser already holds
        // stays untouched.
        return Task.CompletedTask;
      }

      var cookieValue = _encryptor.Encrypt(_options.EncryptionKey, refreshToken);
      return SaveTokenAsync(context, _options.AuthCookieName(), cookieValue);
    }

    ///<inheritDoc />
    public async Task SaveIdentityTokenCookieAsync(HttpContext context, string identityToken)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      if (string.IsNullOrWhiteSpace(identityToken))
      {
        return;
      }

      var cookieValue = _encryptor.Encrypt(_options.EncryptionKey, identityToken);
      // The identity cookie gets its own options, a copy of the shared settings with the shared
      // route path. The browser then sends it to every endpoint whose routes feed that path.
      await SaveTokenAsync(
          context,
          _options.IdentityCookieName(),
          cookieValue,
          CreateCookieOptions(ResolveSharedIdentityTokenCookiePath(context)));
    }

    ///<inheritDoc />
    public async Task SaveLoginCookieAsync(HttpContext context, string codeVerifier, string state)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      if (string.IsNullOrWhiteSpace(codeVerifier))
      {
        throw new ArgumentNullException(nameof(codeVerifier));
      }

      if (string.IsNullOrWhiteSpace(state))
      {
        throw new ArgumentNullException(nameof(state));
      }

      // Verifier and state are packed into one anonymous object, serialized and encrypted. They
      // are read back with DecryptCookieValueAsync<T> into a type whose property names match.
      var cookieValue = await CreateEncryptedCookieAsync(new { CodeVerifier = codeVerifier, State = state });
      await SaveTokenAsync(context, _options.LoginCookieName(), cookieValue);
    }

    ///<inheritdoc />
    public Task SaveAntiforgeryCookieAsync(HttpContext context, string antiforgeryToken)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      if (string.IsNullOrWhiteSpace(antiforgeryToken))
      {
        return Task.CompletedTask;
      }

      var cookieValue = _encryptor.Encrypt(_options.EncryptionKey, antiforgeryToken);
      return SaveTokenAsync(context, _options.AntiforgeryCookieName(), cookieValue);
    }

    ///<inheritDoc />
    public Task DeleteCookiesAsync(HttpContext httpContext)
    {
      // Each cookie is deleted only when the request carried it, and with _options.Cookie, so the
      // path and domain match how SaveTokenAsync wrote it.
      var authCookieName = _options.AuthCookieName();
      if (httpContext.Request.Cookies.ContainsKey(authCookieName))
      {
        httpContext.Response.Cookies.Delete(authCookieName, _options.Cookie);
      }

      var accessCookieName = _options.AccessCookieName();
      if (httpContext.Request.Cookies.ContainsKey(accessCookieName))
      {
        httpContext.Response.Cookies.Delete(accessCookieName, _options.Cookie);
      }

      // The identity cookie is deleted without checking the request, because it may exist under
      // several paths at once.
      DeleteIdentityTokenCookies(httpContext);

      var loginCookieName = _options.LoginCookieName();
      if (httpContext.Request.Cookies.ContainsKey(loginCookieName))
      {
        httpContext.Response.Cookies.Delete(loginCookieName, _options.Cookie);
      }

      var antiforgeryCookieName = _options.AntiforgeryCookieName();
      if (!string.IsNullOrWhiteSpace(antiforgeryCookieName)
          && httpContext.Request.Cookies.ContainsKey(antiforgeryCookieName))
      {
        httpContext.Response.Cookies.Delete(antiforgeryCookieName, _options.Cookie);
      }

      // A separately configured antiforgery cookie name is deleted too, unless it equals the name
      // already handled. This delete passes no options.
      var configuredAntiforgeryCookieName = _options.Antiforgery?.Cookie?.Name;
      if (!string.IsNullOrWhiteSpace(configuredAntiforgeryCookieName)
          && configuredAntiforgeryCookieName != antiforgeryCookieName
          && httpContext.Request.Cookies.ContainsKey(configuredAntiforgeryCookieName))
      {
        httpContext.Response.Cookies.Delete(configuredAntiforgeryCookieName);
      }

      return Task.CompletedTask;
    }

    ///<inheritdoc />
    public Task DeleteLoginCookieAsync(HttpContext httpContext)
    {
      if (httpContext == null)
      {
        throw new ArgumentNullException(nameof(httpContext));
      }

      var name = _options.LoginCookieName();

      if (httpContext.Request.Cookies.ContainsKey(name))
      {
        httpContext.Response.Cookies.Delete(name, _options.Cookie);
      }

      return Task.CompletedTask;
    }

    // Save a token to a cookie.
    protected Task SaveTokenAsync(HttpContext context, string cookieName, string token, CookieOptions cookieOptions = null)
    {
      // Blank values are dropped here as well, so no empty cookie is ever appended.
      if (string.IsNullOrWhiteSpace(token))
      {
        return Task.CompletedTask;
      }

      // Without explicit options the shared _options.Cookie instance is used as is.
      context.Response.Cookies.Append(cookieName, token, cookieOptions ?? _options.Cookie);
      return Task.CompletedTask;
    }

    private void DeleteIdentityTokenCookies(HttpContext httpContext)
    {
      var identityCookieName = _options.IdentityCookieName();
      // Ordinal case-insensitive set, so paths that differ only in case lead to one delete.
      var cookiePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      AddCookiePath(cookiePaths, NormalizeCookiePath(_options.Cookie.Path));
      AddCookiePath(cookiePaths, ResolveSharedIdentityTokenCookiePath(httpContext));

      foreach (var legacyPath in ResolveLegacyIdentityTokenCookiePaths(httpContext))
      {
        AddCookiePath(cookiePaths, legacyPath);
      }

      // Browsers keep a separate cookie per path, so a delete only takes effect for a matching
      // path. Here it is sent once with no options and then once per collected path.
      httpContext.Response.Cookies.Delete(identityCookieName);

      foreach (var path in cookiePaths)
      {
        httpContext.Response.Cookies.Delete(identityCookieName, CreateCookieOptions(path));
      }
    }

    private CookieOptions CreateCookieOptions(string path)
    {
      // A new options object is built instead of changing _options.Cookie, which other cookies
      // share. Path falls back from the given path to the configured path to root.
      return new CookieOptions
      {
        Domain = _options.Cookie.Domain,
        Expires = _options.Cookie.Expires,
        HttpOnly = _options.Cookie.HttpOnly,
        IsEssential = _options.Cookie.IsEssential,
        MaxAge = _options.Cookie.MaxAge,
        SameSite = _options.Cookie.SameSite,
        Secure = _options.Cookie.Secure,
        Path = NormalizeCookiePath(path) ?? NormalizeCookiePath(_options.Cookie.Path) ?? "/"
      };
    }

    private string ResolveSharedIdentityTokenCookiePath(HttpContext context)
    {
      // Example: claims at /api/claims, logout at /api/logout and both bridge actions under
      // /api/login give /api as the shared path.
      var candidatePaths = new[]
      {
        ResolveRoutePath(context, nameof(OAuthAgent.Controllers.ClaimsController.GetClaims), "Claims"),
        ResolveRoutePath(context, nameof(OAuthAgent.Controllers.LogoutController.Logout), "Logout"),
        ResolveRoutePath(context, nameof(OAuthAgent.Controllers.LoginController.StartLogoutBridge), "Login"),
        ResolveRoutePath(context, nameof(OAuthAgent.Controllers.LoginController.BridgeStatus), "Login")
      };

      // When none of the routes resolve, the configured cookie path or root is used.
      return ResolveCommonCookiePath(candidatePaths) ?? NormalizeCookiePath(_options.Cookie.Path) ?? "/";
    }

    private IEnumerable<string> ResolveLegacyIdentityTokenCookiePaths(HttpContext context)
    {
      // Only routes that resolve are kept, each path once regardless of case.
      return new[]
      {
        ResolveRoutePath(context, nameof(OAuthAgent.Controllers.ClaimsController.GetClaims), "Claims"),
        ResolveRoutePath(context, nameof(OAuthAgent.Controllers.LogoutController.Logout), "Logout")
      }.Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(StringComparer.OrdinalIgnoreCase);
    }

    private string ResolveRoutePath(HttpContext context, string action, string controller)
    {
      // The accessor's current context wins over the passed one. When no route matches,
      // GetPathByAction gives null, and normalization passes that through.
      var httpContext = _contextAccessor.HttpContext ?? context;
      return NormalizeCookiePath(_linkGenerator.GetPathByAction(httpContext, action, controller));
    }

    private static string ResolveCommonCookiePath(IEnumerable<string> paths)
    {
      var normalizedPaths = paths
        .Where(path => !string.IsNullOrWhiteSpace(path))
        .Select(NormalizeCookiePath)
        .Where(path => !string.IsNullOrWhiteSpace(path))
        .ToList();

      if (normalizedPaths.Count == 0)
      {
        return null;
      }

      // Worked example: ["/api/claims", "/api/logout"] starts from [api, claims]. Against [api,
      // logout] one segment matches, which leaves [api] and returns "/api".
      var commonSegments = SplitPathSegments(normalizedPaths[0]);
      // Once nothing is common, later paths cannot add segments back, so the loop stops early.
      for (var i = 1; i < normalizedPaths.Count && commonSegments.Count > 0; i++)
      {
        var pathSegments = SplitPathSegments(normalizedPaths[i]);
        var matchingSegmentCount = 0;

        while (matchingSegmentCount < commonSegments.Count
               && matchingSegmentCount < pathSegments.Count
               && string.Equals(
                 commonSegments[matchingSegmentCount],
                 pathSegments[matchingSegmentCount],
                 StringComparison.OrdinalIgnoreCase))
        {
          matchingSegmentCount++;
        }

        // The common prefix only shrinks: it is cut to the number of leading segments that match,
        // compared without case.
        commonSegments = commonSegments.Take(matchingSegmentCount).ToList();
      }

      // Paths with no shared first segment, or only root paths, give "/".
      return commonSegments.Count == 0
        ? "/"
        : "/" + string.Join("/", commonSegments);
    }

    private static List<string> SplitPathSegments(string path)
    {
      return (NormalizeCookiePath(path) ?? string.Empty)
        .Split('/', StringSplitOptions.RemoveEmptyEntries)
        .ToList();
    }

    /// <summary>
    /// Example: "  Api/Claims/?x=1 " is trimmed, the query is cut off, a leading slash is added, it
    /// is lowercased and the trailing slash removed, giving "/api/claims". An absolute URI is
    /// reduced to its path first. Blank input gives null, which callers use to trigger their
    /// fallbacks.
    /// </summary>
    private static string NormalizeCookiePath(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
      {
        return null;
      }

      var normalizedPath = path.Trim();

      if (Uri.TryCreate(normalizedPath, UriKind.Absolute, out var absoluteUri))
      {
        normalizedPath = absoluteUri.AbsolutePath;
      }

      var queryIndex = normalizedPath.IndexOf('?');
      if (queryIndex >= 0)
      {
        normalizedPath = normalizedPath.Substring(0, queryIndex);
      }

      if (!normalizedPath.StartsWith("/", StringComparison.Ordinal))
      {
        normalizedPath = "/" + normalizedPath;
      }

      normalizedPath = normalizedPath.ToLowerInvariant();

      // "/" is returned as is, so trimming never turns root into an empty string.
      if (normalizedPath.Length <= 1)
      {
        return normalizedPath;
      }

      return normalizedPath.TrimEnd('/');
    }

    private static void AddCookiePath(ISet<string> cookiePaths, string path)
    {
      // Blank paths are skipped, and the set ignores paths it already holds.
      if (!string.IsNullOrWhiteSpace(path))
      {
        cookiePaths.Add(path);
      }
    }
  }
}
