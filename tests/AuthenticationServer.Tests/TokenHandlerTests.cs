/*
 * Tests the token handler as a browser app uses it: JSON posts from the app's Origin, with the
 * antiforgery header added once signed in. App pairs two clients. Agent keeps the handler's
 * cookies in a CookieContainer that tests can read and tamper with, and Site is a separate browser
 * client for the sign-in pages. SignedInAsync runs the whole login path and stores the antiforgery
 * token from login end, which later calls send. The tests then check cookies, session status,
 * claims, refresh, logout, the logout bridge and the refusals.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Xunit;
using static AuthenticationServer.Tests.AuthenticationServerHost;

namespace AuthenticationServer.Tests;

/// <summary>
/// The token handler as a browser app calls it: JSON requests from the app's origin, its cookies,
/// and the antiforgery header once signed in.
/// </summary>
[Collection("AuthenticationServer")]
public class TokenHandlerTests
{
    /// <summary>
    /// This is the header the handler expects the antiforgery token in; App adds it whenever it
    /// holds a token.
    /// </summary>
    private const string AntiforgeryHeader = "x-oauthagent-csrf";

    private sealed class App : IDisposable
    {
        public CookieContainer Cookies { get; } = new();
        public HttpClient Agent { get; }
        public HttpClient Site { get; } = Browser();
        public string Antiforgery { get; set; }

        public App()
        {
            // Redirects are turned off so the handler's responses are seen as they are, and every
            // request carries the app's Origin.
            Agent = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(AgentUrl + "/") };
            Agent.DefaultRequestHeaders.Add("Origin", "http://localhost:3703");
        }

        /// <summary>
        /// Sends body as JSON, or an empty object when it is null. Returns the status with the
        /// parsed body, or default when the body is empty, such as the 204 from Refresh. Cloning
        /// keeps the element usable apart from its JsonDocument. Passing antiforgery false leaves
        /// the header off.
        /// </summary>
        public async Task<(HttpStatusCode Status, JsonElement Body)> PostAsync(string path, object body = null, bool antiforgery = true)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(body ?? new { }) };
            if (antiforgery && Antiforgery != null)
                request.Headers.Add(AntiforgeryHeader, Antiforgery);
            using var response = await Agent.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone());
        }

        /// <summary>
        /// Unlike PostAsync, this always sends the header and asserts the 200 itself.
        /// </summary>
        public async Task<JsonElement> GetAsync(string path)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add(AntiforgeryHeader, Antiforgery);
            using var response = await Agent.SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.Clone();
        }

        /// <summary>
        /// Returns the value of a cookie stored for the handler's URL, or null when there is no
        /// such cookie.
        /// </summary>
        public string Cookie(string name) => Cookies.GetCookies(new Uri(AgentUrl)).FirstOrDefault(x => x.Name == name)?.Value;

        public void Dispose()
        {
            Agent.Dispose();
            Site.Dispose();
        }
    }

    /// <summary>
    /// Login start, the user signing in at the sign-in site, and login end with the page URL the
    /// site sent the browser back to.
    /// </summary>
    private static async Task<App> SignedInAsync()
    {
        var app = new App();
        var (status, start) = await app.PostAsync("Login/Start");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.NotNull(app.Cookie("OAUTHAGENT-LOGIN"));
        // Because redirects are not followed, Location here is the site's login page, and its
        // ReturnUrl carries the authorize request back.
        using var toLogin = await app.Site.GetAsync(start.GetProperty("authorizationRequestUrl").GetString());
        var returnUrl = QueryHelpers.ParseQuery(new Uri(new Uri(Url), toLogin.Headers.Location!).Query)["ReturnUrl"].ToString();
        (await SignInAsync(app.Site, "admin", "admin", returnUrl)).Dispose();
        // After sign-in, following ReturnUrl makes the site redirect to the app's callback; that
        // URL is what login end takes as pageUrl.
        using var back = await app.Site.GetAsync(returnUrl);

        var (ended, end) = await app.PostAsync("Login/End", new { pageUrl = back.Headers.Location!.ToString() });
        Assert.Equal(HttpStatusCode.OK, ended);
        Assert.True(end.GetProperty("isLoggedIn").GetBoolean());
        // Later calls send this token in the antiforgery header.
        app.Antiforgery = end.GetProperty("antiforgery").GetString();
        return app;
    }

    [Fact]
    public async Task LoginWritesTheTokenCookiesAndTheSessionStatusIntrospectsThem()
    {
        using var app = await SignedInAsync();
        // Login end replaces the temporary login cookie with the access, auth and ID cookies.
        Assert.All(new[] { "OAUTHAGENT-AT", "OAUTHAGENT-AUTH", "OAUTHAGENT-ID" }, x => Assert.NotNull(app.Cookie(x)));
        Assert.Null(app.Cookie("OAUTHAGENT-LOGIN"));

        var (status, session) = await app.PostAsync("Login/Status");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.True(session.GetProperty("isTokenValid").GetBoolean());
        Assert.True(session.GetProperty("isRefreshTokenValid").GetBoolean());
        // refreshExpiration is compared with Unix milliseconds.
        Assert.True(session.GetProperty("refreshExpiration").GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    [Fact]
    public async Task ClaimsComeFromTheIdentityTokenAndUserInfoFromTheSite()
    {
        using var app = await SignedInAsync();
        Assert.Contains((await app.GetAsync("Claims")).EnumerateArray(), x => x.GetProperty("type").GetString() == "sub");
        Assert.Contains((await app.GetAsync("UserInfo")).EnumerateArray(), x => x.GetProperty("value").GetString() == "admin");
    }

    [Fact]
    public async Task RefreshWritesNewTokensAndLogoutRevokesThemAndClearsTheCookies()
    {
        using var app = await SignedInAsync();
        var accessToken = app.Cookie("OAUTHAGENT-AT");
        Assert.Equal(HttpStatusCode.NoContent, (await app.PostAsync("Refresh")).Status);
        // Refresh answers 204 with no body and rewrites the access token cookie with a different
        // value.
        Assert.NotEqual(accessToken, app.Cookie("OAUTHAGENT-AT"));

        var (status, logout) = await app.PostAsync("Logout");
        Assert.Equal(HttpStatusCode.OK, status);
        // The logout URL points at the server's end-session endpoint with the ID token as hint,
        // and the access token cookie is gone afterwards.
        Assert.StartsWith(Url + "/connect/endsession?id_token_hint=", logout.GetProperty("logoutUrl").GetString());
        Assert.Null(app.Cookie("OAUTHAGENT-AT"));
        var (_, session) = await app.PostAsync("Login/Status", antiforgery: false);
        Assert.False(session.GetProperty("isLoggedIn").GetBoolean());
    }

    [Fact]
    public async Task TheLogoutBridgeCarriesALogoutRequestToOtherWindows()
    {
        using var app = await SignedInAsync();
        // Bridge start links a window id and a logout request token to a bridge token and a relay
        // token.
        var (started, bridge) = await app.PostAsync("Login/Bridge/Start", new { vcmWindowId = "w1", logoutRequestToken = "r1" });
        Assert.Equal(HttpStatusCode.OK, started);
        var bridgeToken = bridge.GetProperty("bridgeToken").GetString();

        var (_, before) = await app.PostAsync("Login/Bridge/Status?bridgeToken=" + Uri.EscapeDataString(bridgeToken), antiforgery: false);
        Assert.True(before.GetProperty("isLoggedIn").GetBoolean());
        // Bridge status and logout requests are sent without the antiforgery header and are keyed
        // by the bridge token.
        var (_, requested) = await app.PostAsync("Login/Bridge/Request-Logout", new { bridgeToken }, antiforgery: false);
        Assert.True(requested.GetProperty("logoutRequested").GetBoolean());
        var (_, relay) = await app.PostAsync("Login/Bridge/Relay/Validate", new { relayToken = bridge.GetProperty("relayToken").GetString(), vcmWindowId = "w1", logoutRequestToken = "r1" });
        Assert.True(relay.GetProperty("isValid").GetBoolean());
        // The relay token is checked against the window id it was issued for: the same relay and
        // request tokens with another window id are rejected.
        var (_, forged) = await app.PostAsync("Login/Bridge/Relay/Validate", new { relayToken = bridge.GetProperty("relayToken").GetString(), vcmWindowId = "w2", logoutRequestToken = "r1" });
        Assert.False(forged.GetProperty("isValid").GetBoolean());
    }

    [Fact]
    public async Task LoginRequiredIsReportedAndRequestsWithoutTheLoginCookieTheAntiforgeryHeaderOrAnIntactCookieAreRefused()
    {
        using var app = new App();
        // Before sign-in, a callback with error=login_required is reported as needing a prompt,
        // while a callback with a code but no login cookie from Login/Start gets a 400.
        var (_, required) = await app.PostAsync("Login/End", new { pageUrl = "http://localhost:5555/callback?error=login_required&state=x" });
        Assert.True(required.GetProperty("isLogonPromptRequired").GetBoolean());
        Assert.Equal(HttpStatusCode.BadRequest, (await app.PostAsync("Login/End", new { pageUrl = "http://localhost:5555/callback?code=c&state=x" })).Status);

        using var signedIn = await SignedInAsync();
        Assert.Equal(HttpStatusCode.OK, (await signedIn.PostAsync("Login/Status")).Status);
        var withoutHeader = await signedIn.PostAsync("Refresh", antiforgery: false);
        // Without the header Refresh must not succeed; only the absence of a 204 is checked.
        Assert.NotEqual(HttpStatusCode.NoContent, withoutHeader.Status);

        var cookie = signedIn.Cookies.GetCookies(new Uri(AgentUrl)).First(x => x.Name == "OAUTHAGENT-AT");
        // Changing the last four characters of the encrypted cookie breaks its authentication tag,
        // so reading it fails with a 500 whose error mentions the tag. The conditional makes sure
        // the value really changes.
        cookie.Value = cookie.Value[..^4] + (cookie.Value.EndsWith("AAAA") ? "BBBB" : "AAAA");
        var (tamperedStatus, tampered) = await signedIn.PostAsync("Login/Status");
        Assert.Equal(HttpStatusCode.InternalServerError, tamperedStatus);
        Assert.Contains("authentication tag", tampered.GetProperty("errors")[0].GetProperty("message").GetString());
    }
}
