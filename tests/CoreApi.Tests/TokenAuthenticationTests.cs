/*
 * Runs a real issuer on a random loopback port serving OpenID discovery, a JSON Web Key set built
 * from an in-memory RSA key, and a form-based introspection endpoint, then an in-memory API whose
 * token authentication points at that issuer. InitializeAsync must start the issuer first, because
 * its bound URL becomes the authority that both the discovery document and the API options read.
 * Token signs JWTs with the same key, and Get sends any token as a bearer header to a protected
 * route.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using Core.Api.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Xunit;
using AuthenticationOptions = Core.Api.Authentication.AuthenticationOptions;

namespace CoreApi.Tests;

/// <summary>
/// An issuer on loopback (discovery, keys, introspection) and an API set up as 001 sets it up.
/// </summary>
public sealed class TokenAuthenticationTests : IAsyncLifetime
{
    /// <summary>
    /// The key id is published in the key set and written into the header of each signed token,
    /// which lets the API match a signature to this key.
    /// </summary>
    private readonly RsaSecurityKey _key = new(RSA.Create(2048)) { KeyId = "k1" };
    private WebApplication _issuer;
    private WebApplication _api;
    private string _authority;

    public async Task InitializeAsync()
    {
        var issuer = WebApplication.CreateBuilder();
        issuer.WebHost.UseUrls("http://127.0.0.1:0");
        _issuer = issuer.Build();
        // The handlers read _authority when a request arrives, not when they are mapped, so
        // discovery returns the real URL even though the field is set only after StartAsync.
        _issuer.MapGet("/.well-known/openid-configuration", () => Results.Json(new Dictionary<string, object>
        {
            ["issuer"] = _authority,
            ["jwks_uri"] = _authority + "/keys",
            ["introspection_endpoint"] = _authority + "/introspect",
        }));
        // Only the public parameters are exported; modulus and exponent are Base64Url-encoded
        // because the JWK n and e members take that form.
        var parameters = _key.Rsa.ExportParameters(false);
        _issuer.MapGet("/keys", () => Results.Json(new
        {
            keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = _key.KeyId,
                n = Base64UrlEncoder.Encode(parameters.Modulus), e = Base64UrlEncoder.Encode(parameters.Exponent) } }
        }));
        _issuer.MapPost("/introspect", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            // Only the exact value reference-token is active, with scope api; any other token is
            // reported inactive, which the revoked-token case relies on.
            return form["token"] == "reference-token"
                ? Results.Json(new { active = true, sub = "alice", scope = "api" })
                : Results.Json(new { active = false });
        });
        await _issuer.StartAsync();
        // With port 0 the operating system chooses the port; Urls then holds the bound address,
        // and Single throws unless there is exactly one.
        _authority = _issuer.Urls.Single();

        var api = WebApplication.CreateBuilder();
        api.WebHost.UseTestServer();
        // Audience validation is on with audience api, and the issuer's own URL is the only
        // accepted issuer; the two trailing string arguments are passed as they stand.
        api.Services.AddTokenAuthentication(new AuthenticationOptions
        {
            Authority = _authority,
            RequireHttpsMetadata = false,
            Issuers = [_authority],
            ValidateAudience = true,
            Audience = "api",
        }, "api", "secret");
        // Both policies demand a scope claim of api, so a token that is otherwise valid but
        // carries another scope authenticates yet is forbidden.
        api.Services.AddAuthorization(options => options.AddPolicy("Api Policy",
            policy => policy.AddTokenAuthenticationSchemes().RequireClaim("scope", "api")));
        // Only the JWT scheme: a reference token reaches introspection through its forward selector.
        api.Services.AddAuthorization(options => options.AddPolicy("Jwt Policy",
            policy => policy.AddAuthenticationSchemes(Core.Api.Authentication.Constants.BearerAuthenticationScheme).RequireClaim("scope", "api")));
        _api = api.Build();
        _api.UseAuthentication();
        _api.UseAuthorization();
        // Returns sub, or the name identifier claim when sub is absent, so the subject comes back
        // whichever claim type the handler produced.
        _api.MapGet("/data", (ClaimsPrincipal user) => (user.FindFirst("sub") ?? user.FindFirst(ClaimTypes.NameIdentifier))?.Value).RequireAuthorization("Api Policy");
        _api.MapGet("/jwt", (ClaimsPrincipal user) => user.FindFirst("sub")?.Value).RequireAuthorization("Jwt Policy");
        await _api.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _api.DisposeAsync();
        await _issuer.DisposeAsync();
    }

    /// <summary>
    /// NotBefore and IssuedAt sit 30 minutes before expiry: with the default 10 they are 20 minutes
    /// ago; with -10 the token expired 10 minutes ago and was issued 40 minutes ago, so it is
    /// expired yet its times stay in order.
    /// </summary>
    private string Token(string audience = "api", string scope = "api", int expiresInMinutes = 10) =>
        new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = _authority,
            Audience = audience,
            TokenType = "at+jwt",
            NotBefore = DateTime.UtcNow.AddMinutes(expiresInMinutes - 30),
            IssuedAt = DateTime.UtcNow.AddMinutes(expiresInMinutes - 30),
            Expires = DateTime.UtcNow.AddMinutes(expiresInMinutes),
            Claims = new Dictionary<string, object> { ["sub"] = "alice", ["scope"] = scope },
            SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.RsaSha256),
        });

    private async Task<HttpResponseMessage> Get(string token, string path = "/data")
    {
        // Each call takes a new test client, so the Authorization header set here does not carry
        // over to other requests.
        var client = _api.GetTestClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await client.GetAsync(path);
    }

    [Fact]
    public async Task JwtFromTheIssuerPasses()
    {
        var response = await Get(Token());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("alice", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ReferenceTokenIsIntrospected()
    {
        // A reference token is not a JWT, yet the test expects it to pass on the JWT-only route
        // through introspection, and an inactive token to be refused with 401.
        var response = await Get("reference-token", "/jwt");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("alice", await response.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("revoked-token", "/jwt")).StatusCode);
    }

    [Fact]
    public async Task WrongAudienceExpiredTokenAndMissingScopeAreRefused()
    {
        // A wrong audience or an expired token fails authentication and gives 401; a wrong scope
        // authenticates but fails the policy and gives 403.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get(Token(audience: "other"))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get(Token(expiresInMinutes: -10))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Get(Token(scope: "other"))).StatusCode);
    }
}
