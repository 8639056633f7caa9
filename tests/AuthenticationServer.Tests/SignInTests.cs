/*
 * Exercises local sign-in and the OAuth and OpenID endpoints of the shared authentication server
 * host, through a cookie-keeping browser client and raw token requests. The tests cover password
 * sign-in, lockout, sign-out, the code flow with its PKCE verifier, client credentials,
 * introspection and grant revocation. They also cover refusals of unknown clients, wrong secrets,
 * unregistered redirects and reused or expired codes. One test changes a client's code lifetime
 * directly in the Postgres database and sets it back in a finally block. This matters because the
 * host and its database are shared by the whole "AuthenticationServer" collection.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Identity.Models;
using Identity.Services;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AuthenticationServer.Tests.AuthenticationServerHost;

namespace AuthenticationServer.Tests;

[Collection("AuthenticationServer")]
public class SignInTests(AuthenticationServerHost host)
{
    [Fact]
    public void AnEventsClientAddressIsTheConnectionsNotOneTheClientNamesInAHeader()
    {
        // A bare DefaultHttpContext is enough, because the extension reads only the context.
        var context = new Microsoft.AspNetCore.Http.DefaultHttpContext();
        // The connection address differs from the one both forwarding headers name, so the result
        // shows which source was used.
        context.Connection.RemoteIpAddress = IPAddress.Parse("198.51.100.7");
        context.Request.Headers["X-Forwarded-For"] = "203.0.113.9";
        context.Request.Headers["X-Real-IP"] = "203.0.113.9";

        Assert.Equal("198.51.100.7", AuthenticationServer.Extensions.HttpContextExtensions.GetClientIpAddress(context));
    }

    [Fact]
    public async Task TheLoginPageSignsInWithTheRightPasswordOnly()
    {
        using var browser = Browser();
        Assert.Contains("name=\"UserName\"", await browser.GetStringAsync("/Account/Login"));

        // A wrong password re-renders the form with status 200 and a validation summary instead of
        // redirecting.
        using var refused = await SignInAsync(browser, "admin", "wrong");
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("validation-summary-errors", await refused.Content.ReadAsStringAsync());

        using var signedIn = await SignInAsync(browser, "admin", "admin");
        // The right password redirects and sets the Identity application cookie as the first
        // Set-Cookie header.
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        Assert.Contains(".AspNetCore.Identity.Application", signedIn.Headers.GetValues("Set-Cookie").First());
    }

    [Fact]
    public async Task AUserIsLockedOutAfterRepeatedWrongPasswords()
    {
        // The user is created directly through UserService in its own scope, which is disposed
        // before the browser runs.
        using (var scope = host.Services.CreateScope())
        {
            var users = scope.ServiceProvider.GetRequiredService<UserService>();
            Assert.True((await users.CreateAsync(new User { UserName = "dora", Email = "dora@mideno.test" }, "Dora-Passw0rd")).Succeeded);
        }

        using var browser = Browser();
        // Three wrong passwords are enough to lock the account here; each response is disposed at
        // once.
        for (var i = 0; i < 3; i++)
            (await SignInAsync(browser, "dora", "wrong")).Dispose();
        // Once locked, even the right password gets the lockout message on a 200 page instead of
        // the redirect.
        using var evenRight = await SignInAsync(browser, "dora", "Dora-Passw0rd");
        Assert.Equal(HttpStatusCode.OK, evenRight.StatusCode);
        Assert.Contains("temporarily locked", await evenRight.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SigningOutEndsTheSession()
    {
        using var browser = Browser();
        (await SignInAsync(browser, "admin", "admin")).Dispose();
        // Grants needs a signed-in session, so OK shows the session cookie is being sent.
        using var grants = await browser.GetAsync("/Grants");
        Assert.Equal(HttpStatusCode.OK, grants.StatusCode);

        // Without a prompt (the default), the sign-out page signs out at once.
        Assert.Contains("signed out", await browser.GetStringAsync("/Account/Logout"));
        using var after = await browser.GetAsync("/Grants");
        // After sign-out the same cookie no longer counts, and Grants redirects to the login page.
        Assert.Equal(HttpStatusCode.Redirect, after.StatusCode);
        Assert.Contains("/Account/Login", after.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task AnAuthorizationCodeGivesTokensThatTheApiAndIntrospectionAccept()
    {
        using var browser = Browser();
        // AuthorizeAsync returns the code together with the PKCE verifier that must go with it to
        // the token endpoint.
        var (code, verifier) = await AuthorizeAsync(browser, "openid profile authapi.full_access offline_access");
        var (status, tokens) = await ExchangeAsync(code, verifier);
        // The token body is the failure message, so a refusal shows the server's error.
        Assert.True(HttpStatusCode.OK == status, tokens.ToString());
        var accessToken = tokens.GetProperty("access_token").GetString();
        var refreshToken = tokens.GetProperty("refresh_token").GetString();
        Assert.True(tokens.TryGetProperty("id_token", out _));

        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(accessToken, HttpMethod.Get, "/api/Profile")).Status);

        // The call authenticates as the API client and passes the UI client's credentials with the
        // refresh token, so both tokens are reported.
        var (_, introspection) = await PostAsync("/connect/introspect", new()
        {
            ["token"] = accessToken, ["refresh_token"] = refreshToken,
            ["token_client_id"] = "capacitymanagementui", ["token_client_secret"] = ClientSecret,
            ["client_id"] = "authentication.api", ["client_secret"] = "AUTHENTICATION_API_SECRET",
        });
        Assert.True(introspection.GetProperty("active").GetBoolean());
        Assert.True(introspection.GetProperty("refresh_active").GetBoolean());
        // refresh_exp is compared with Unix time in milliseconds, so it must be in milliseconds
        // too; a value in seconds would be about a thousand times smaller and fail.
        Assert.True(introspection.GetProperty("refresh_exp").GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

        // The client's grant is listed on the grants page until it is revoked there.
        Assert.Contains("<h2>", await browser.GetStringAsync("/Grants"));
        (await PostFormAsync(browser, "/Grants", "/Grants/Revoke", new() { ["clientId"] = "capacitymanagementui" })).Dispose();
        // With the grant revoked, the page lists no client heading.
        Assert.DoesNotContain("<h2>", await browser.GetStringAsync("/Grants"));
        var (refreshed, _) = await PostAsync("/connect/token", new()
        {
            ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken, ["client_id"] = "capacitymanagementui", ["client_secret"] = ClientSecret,
        });
        // The refresh token issued before the revocation is now refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, refreshed);
    }

    [Fact]
    public async Task AClientCredentialsTokenIsAcceptedByTheApi()
    {
        var (status, tokens) = await PostAsync("/connect/token", new()
        {
            ["grant_type"] = "client_credentials", ["scope"] = "authapi.full_access",
            ["client_id"] = "devopstest", ["client_secret"] = "<devopstest-client-secret>",
        });
        Assert.Equal(HttpStatusCode.OK, status);
        // No licence is saved: the API answers, rather than refusing the token.
        Assert.Equal(HttpStatusCode.NotFound, (await ApiAsync(tokens.GetProperty("access_token").GetString(), HttpMethod.Get, "/api/License/status")).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await ApiAsync("not-a-token", HttpMethod.Get, "/api/License/status")).Status);
    }

    [Fact]
    public async Task RequestsFromUnknownClientsWrongSecretsUnregisteredRedirectsAndUsedCodesAreRefused()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync("/connect/token", new()
        {
            ["grant_type"] = "client_credentials", ["client_id"] = "nobody", ["client_secret"] = "x",
        })).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync("/connect/token", new()
        {
            ["grant_type"] = "client_credentials", ["client_id"] = "devopstest", ["client_secret"] = "wrong",
        })).Status);

        using var browser = Browser();
        // An unregistered redirect_uri sends the browser to the server's own error page, never to
        // the given address.
        using var unregistered = await browser.GetAsync("/connect/authorize?client_id=capacitymanagementui&response_type=code&scope=openid&redirect_uri=http://evil.example/cb");
        Assert.StartsWith("/Home/Error", unregistered.Headers.Location!.OriginalString);
        Assert.Contains("Invalid redirect_uri", await browser.GetStringAsync(unregistered.Headers.Location.OriginalString));

        var (code, verifier) = await AuthorizeAsync(browser, "openid authapi.full_access");
        Assert.Equal(HttpStatusCode.OK, (await ExchangeAsync(code, verifier)).Status);
        // A code can be exchanged only once; the second exchange is refused with invalid_grant.
        var (reused, error) = await ExchangeAsync(code, verifier);
        Assert.Equal(HttpStatusCode.BadRequest, reused);
        Assert.Equal("invalid_grant", error.GetProperty("error").GetString());

        // A code outlives its client's code lifetime (here none) and is refused.
        await SetCodeLifetimeAsync(0);
        try
        {
            using var another = Browser();
            (code, verifier) = await AuthorizeAsync(another, "openid authapi.full_access");
            Assert.Equal("invalid_grant", (await ExchangeAsync(code, verifier)).Body.GetProperty("error").GetString());
        }
        finally
        {
            // Set back in finally so later tests on the shared database get codes that live 300
            // seconds.
            await SetCodeLifetimeAsync(300);
        }
    }

    /// <summary>
    /// Writes straight to the Clients table of the host's Postgres database, changing only the UI
    /// client's row. The identifiers are quoted because they are mixed case, and the lifetime is
    /// passed as a parameter.
    /// </summary>
    private async Task SetCodeLifetimeAsync(int seconds)
    {
        await using var connection = new Npgsql.NpgsqlConnection(host.ConnectionString);
        await connection.OpenAsync();
        await using var command = new Npgsql.NpgsqlCommand("UPDATE \"Clients\" SET \"AuthorizationCodeLifetime\" = @seconds WHERE \"ClientId\" = 'capacitymanagementui'", connection);
        command.Parameters.AddWithValue("seconds", seconds);
        await command.ExecuteNonQueryAsync();
    }
}
