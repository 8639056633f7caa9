/*
 * Starts the authentication server and its token handler host in-process for a test collection,
 * configured only through environment variables set before either host is built. InitializeAsync
 * writes a self-signed signing certificate and a random token-handler key to temporary files, sets
 * the variables, drops the test database, then migrates and seeds it through the program's
 * non-public migration host. After that it builds and starts both hosts, and DisposeAsync stops
 * them in reverse order. The static helpers act as a browser and as protocol clients:
 * AuthorizeAsync runs the authorization-code request with PKCE through the sign-in page,
 * ExchangeAsync trades the code for tokens, and ApiAsync and PostAsync call the API and protocol
 * endpoints.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using AuthenticationServer;
using Core.EntityFramework.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

namespace AuthenticationServer.Tests;

/// <summary>
/// The authentication server as its Program builds it: migrated and seeded through the migration
/// host as Program.Main does, then started on its port 3702, in the Testing environment (which
/// seeds the client-credentials test client), with a signing certificate made for the run.
/// </summary>
public sealed class AuthenticationServerHost : IAsyncLifetime
{
    /// <summary>
    /// Must agree with the port and host set for the server's endpoint below, and is also given as
    /// the authority, so tokens and their validation name the same address.
    /// </summary>
    public const string Url = "http://localhost:3702";
    public const string RedirectUri = "http://localhost:5555/callback";
    public const string ClientSecret = "<capacitymanagementui-client-secret>";

    /// <summary>
    /// The token handler host listens on 3703, as its OAUTH_ port variable sets.
    /// </summary>
    public const string AgentUrl = "http://localhost:3703/oauth-agent";

    /// <summary>
    /// Both hosts are built in InitializeAsync and are null until it has run, so Services and
    /// DisposeAsync depend on it.
    /// </summary>
    private IWebHost _server;
    private IWebHost _tokenHandler;

    /// <summary>
    /// The variable may change the server, port and credentials, but the database name is always
    /// overwritten with the one InitializeAsync drops and rebuilds.
    /// </summary>
    public string ConnectionString { get; } = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("MIDENO_TEST_DB")
        ?? "Host=localhost;Port=5432;Database=mideno_tests;Username=mideno;Password=mideno") { Database = "mideno_tests_auth" }.ConnectionString;

    public IServiceProvider Services => _server.Services;

    /// <summary>
    /// Created with the fixture, so its port is already known when the SMTP port variable is set.
    /// </summary>
    public SmtpListener Mail { get; } = new();

    public async Task InitializeAsync()
    {
        // A GUID in the file name gives each run its own certificate file.
        var certificate = Path.Combine(Path.GetTempPath(), "mideno-signing-" + Guid.NewGuid().ToString("N") + ".pfx");
        using (var rsa = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=mideno-tests", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Valid from a day back, so small clock differences cannot make it not yet valid, and
            // for one year.
            using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            // Exported as PFX together with the RSA private key the server needs to sign tokens.
            await File.WriteAllBytesAsync(certificate, created.Export(X509ContentType.Pfx));
        }

        // These must be set before the hosts are built, because configuration reads them then; a
        // double underscore separates sections, and Clients__0 indexes the first client.
        Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "Testing");
        Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", ConnectionString);
        Environment.SetEnvironmentVariable("HttpServer__Endpoints__Http__Host", "localhost");
        Environment.SetEnvironmentVariable("HttpServer__Endpoints__Http__Port", "3702");
        Environment.SetEnvironmentVariable("HttpServer__Endpoints__Http__Scheme", "http");
        Environment.SetEnvironmentVariable("IdentityProvider__Certificate__CertificatePath", certificate);
        Environment.SetEnvironmentVariable("Authentication__Authority", Url);
        Environment.SetEnvironmentVariable("Authentication__RequireHttpsMetadata", "false");
        Environment.SetEnvironmentVariable("Clients__0__ClientId", "capacitymanagementui");
        Environment.SetEnvironmentVariable("Clients__0__RedirectUris__0", RedirectUri);
        Environment.SetEnvironmentVariable("UserAccount__Lockout__AllowedForNewUsers", "true");
        // With only three failed attempts allowed, a lockout is reached quickly.
        Environment.SetEnvironmentVariable("UserAccount__Lockout__MaxFailedAccessAttempts", "3");
        Environment.SetEnvironmentVariable("UserAccount__AccountRecovery__EnableForgotPassword", "true");
        Environment.SetEnvironmentVariable("UserAccount__AccountRecovery__EnableForgotUsername", "true");
        Environment.SetEnvironmentVariable("UserAccount__AccountCreation__AllowRegistration", "true");
        Environment.SetEnvironmentVariable("UserAccount__TwoFactorAuthentication__Enabled", "true");
        // Mail goes to the in-process listener on its own port.
        Environment.SetEnvironmentVariable("Smtp__Host", "127.0.0.1");
        Environment.SetEnvironmentVariable("Smtp__Port", Mail.Port.ToString());
        Environment.SetEnvironmentVariable("Smtp__From", "MideNo");
        Environment.SetEnvironmentVariable("Smtp__Email", "noreply@mideno.test");

        // The token handler host reads only OAUTH_ variables, and its key from a file.
        // The key's name is its file's name.
        var tokenKey = Path.Combine(Directory.CreateTempSubdirectory("mideno-token").FullName, "token.key");
        // 32 random bytes, written as hexadecimal text.
        await File.WriteAllTextAsync(tokenKey, Convert.ToHexString(RandomNumberGenerator.GetBytes(32)));
        Environment.SetEnvironmentVariable("OAUTH_TokenHandler__KeyPath", tokenKey);
        Environment.SetEnvironmentVariable("OAUTH_HttpServer__Endpoints__Http__Host", "localhost");
        Environment.SetEnvironmentVariable("OAUTH_HttpServer__Endpoints__Http__Port", "3703");
        Environment.SetEnvironmentVariable("OAUTH_HttpServer__Endpoints__Http__Scheme", "http");
        Environment.SetEnvironmentVariable("OAUTH_TokenHandler__Authentication__Authority", Url);
        Environment.SetEnvironmentVariable("OAUTH_TokenHandler__Authentication__ClientId", "capacitymanagementui");
        Environment.SetEnvironmentVariable("OAUTH_TokenHandler__Authentication__ClientSecret", "<capacitymanagementui-client-secret>");
        Environment.SetEnvironmentVariable("OAUTH_TokenHandler__Authentication__RedirectUri", RedirectUri);
        Environment.SetEnvironmentVariable("OAUTH_TokenHandler__Authentication__Scope", "openid profile offline_access authapi.full_access token.handler");

        // Connects to the postgres maintenance database, since a database cannot be dropped by a
        // session connected to it; WITH (FORCE) ends any other sessions, so every run starts with
        // no database and rebuilds it.
        await using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres" }.ConnectionString))
        {
            await connection.OpenAsync();
            await new NpgsqlCommand("DROP DATABASE IF EXISTS mideno_tests_auth WITH (FORCE)", connection).ExecuteNonQueryAsync();
        }

        // As Program.Main does: migrate and seed through the migration host, then build the site.
        using (var migrationHost = (IWebHost)typeof(Program).GetMethod("BuildDatabaseMigrationHost", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.Invoke(null, [Array.Empty<string>()]))
        using (var scope = migrationHost!.Services.CreateScope())
        {
            // The migration host's builder is non-public and static, so it is reached by
            // reflection with an empty args array; seeding runs in one of its scopes, and the host
            // is disposed before the site is built.
            await scope.ServiceProvider.GetRequiredService<IDatabaseSeeder>().PopulateDatabaseAsync();
        }

        // Built only after seeding, so the server starts on a populated database; the token
        // handler starts after the server whose address it uses as its authority.
        _server = Program.BuildWebHost([]);
        _tokenHandler = Program.BuildTokenHandlerHost([]);
        await _server.StartAsync();
        await _tokenHandler.StartAsync();
    }

    public async Task DisposeAsync()
    {
        // Stopped in reverse order of starting, with the mail listener last.
        await _tokenHandler.StopAsync();
        _tokenHandler.Dispose();
        await _server.StopAsync();
        _server.Dispose();
        Mail.Dispose();
    }

    /// <summary>
    /// A browser: cookies kept, redirects not followed.
    /// </summary>
    public static HttpClient Browser() =>
        new(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };

    /// <summary>
    /// Posts a page's form with its antiforgery token.
    /// </summary>
    public static async Task<HttpResponseMessage> PostFormAsync(HttpClient browser, string page, string action, Dictionary<string, string> fields)
    {
        // The page is fetched with the same client first, so the antiforgery cookie and the hidden
        // token come from one answer; the token is added to the caller's own dictionary, and if
        // the field is not found it is sent empty.
        var html = await browser.GetStringAsync(page);
        fields["__RequestVerificationToken"] = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await browser.PostAsync(action, new FormUrlEncodedContent(fields));
    }

    /// <summary>
    /// Signs a user in on the sign-in page.
    /// </summary>
    public static Task<HttpResponseMessage> SignInAsync(HttpClient browser, string userName, string password, string returnUrl = "") =>
        PostFormAsync(browser, "/Account/Login?returnUrl=" + Uri.EscapeDataString(returnUrl), "/Account/Login",
            new() { ["UserName"] = userName, ["Password"] = password, ["Provider"] = "local", ["ReturnUrl"] = returnUrl });

    /// <summary>
    /// An authorization request for the seeded browser client, signed in as admin (or by the sign-in
    /// given, which answers with the page that sends the browser back); the code and its PKCE verifier.
    /// </summary>
    public static async Task<(string Code, string Verifier)> AuthorizeAsync(HttpClient browser, string scope, string userName = "admin", string password = "admin",
        Func<string, Task<HttpResponseMessage>> signIn = null)
    {
        // Thirty-two random bytes, base64url-encoded without padding, give a 43-character
        // verifier; the challenge is the base64url SHA-256 of its ASCII bytes, as method S256
        // requires.
        var verifier = WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
        var challenge = WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        var authorize = QueryHelpers.AddQueryString("/connect/authorize", new Dictionary<string, string>
        {
            ["client_id"] = "capacitymanagementui", ["redirect_uri"] = RedirectUri, ["response_type"] = "code", ["scope"] = scope,
            ["state"] = "s1", ["code_challenge"] = challenge, ["code_challenge_method"] = "S256",
        });
        // Not yet signed in, the browser is redirected to the login page, whose ReturnUrl is the
        // authorize request to resume.
        using var toLogin = await browser.GetAsync(authorize);
        Assert.Equal(HttpStatusCode.Redirect, toLogin.StatusCode);
        var login = new Uri(new Uri(Url), toLogin.Headers.Location!);
        Assert.Equal("/Account/Login", login.AbsolutePath);
        var returnUrl = QueryHelpers.ParseQuery(login.Query)["ReturnUrl"].ToString();

        // The default posts the login form; a caller's own sign-in is passed the return URL
        // instead. Either must answer with a page holding that URL HTML-encoded, with & written as
        // &amp;.
        using var signedIn = await (signIn ?? (url => SignInAsync(browser, userName, password, url)))(returnUrl);
        Assert.Contains(returnUrl.Replace("&", "&amp;"), await signedIn.Content.ReadAsStringAsync());
        // Following the return URL as the signed-in browser finishes authorization, which
        // redirects to the callback with the code and the echoed state.
        using var back = await browser.GetAsync(returnUrl);
        Assert.Equal(HttpStatusCode.Redirect, back.StatusCode);
        Assert.StartsWith(RedirectUri, back.Headers.Location!.ToString());
        var query = QueryHelpers.ParseQuery(back.Headers.Location.Query);
        Assert.Equal("s1", query["state"]);
        return (query["code"], verifier);
    }

    /// <summary>
    /// The code is exchanged with the same redirect URI, the verifier whose challenge was sent and
    /// the client's secret.
    /// </summary>
    public static Task<(HttpStatusCode Status, JsonElement Body)> ExchangeAsync(string code, string verifier) =>
        PostAsync("/connect/token", new()
        {
            ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = RedirectUri, ["code_verifier"] = verifier,
            ["client_id"] = "capacitymanagementui", ["client_secret"] = ClientSecret,
        });

    /// <summary>
    /// An access token of the browser client for a user.
    /// </summary>
    public static async Task<string> AccessTokenAsync(string scope, string userName = "admin", string password = "admin")
    {
        // Each call uses a new browser, so no sign-in cookie carries over from one token to the
        // next.
        using var browser = Browser();
        var (code, verifier) = await AuthorizeAsync(browser, scope, userName, password);
        return (await ExchangeAsync(code, verifier)).Body.GetProperty("access_token").GetString();
    }

    /// <summary>
    /// Calls the API with a bearer token, asking for HAL as the site's clients do; a JSON answer is
    /// read, any other is left default.
    /// </summary>
    public static async Task<(HttpStatusCode Status, JsonElement Body)> ApiAsync(string token, HttpMethod method, string path, object body = null)
    {
        // A string body becomes text/plain bytes, any other object is sent as JSON, and null sends
        // no content.
        using var client = new HttpClient { BaseAddress = new Uri(Url) };
        using var request = new HttpRequestMessage(method, path)
        {
            Content = body switch { null => null, string plain => new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(plain)) { Headers = { ContentType = new MediaTypeHeaderValue("text/plain") } }, _ => JsonContent.Create(body) },
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        request.Headers.Accept.ParseAdd("application/hal+json");
        using var response = await client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // The body is parsed only when it starts with { or [, so an empty or plain-text answer
        // leaves Body as default; Clone keeps the element usable apart from its document.
        return (response.StatusCode, text.StartsWith('{') || text.StartsWith('[') ? JsonDocument.Parse(text).RootElement.Clone() : default);
    }

    /// <summary>
    /// Completes when the program's configuration has been read again and meets the condition;
    /// call it before the change that should cause the reload.
    /// </summary>
    public Task ReloadedAsync(Func<Microsoft.Extensions.Configuration.IConfiguration, bool> until)
    {
        // OnChange registers again on each new reload token, so every reload tests the condition
        // until it holds; if that takes longer than ten seconds the task fails with a
        // TimeoutException. Registering before the change keeps a fast reload from being missed.
        var configuration = Services.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>();
        var reloaded = new TaskCompletionSource();
        Microsoft.Extensions.Primitives.ChangeToken.OnChange(configuration.GetReloadToken, () => { if (until(configuration)) reloaded.TrySetResult(); });
        return reloaded.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Posts to a protocol endpoint and reads the JSON answer.
    /// </summary>
    public static async Task<(HttpStatusCode Status, JsonElement Body)> PostAsync(string path, Dictionary<string, string> fields)
    {
        using var client = new HttpClient { BaseAddress = new Uri(Url) };
        using var response = await client.PostAsync(path, new FormUrlEncodedContent(fields));
        var text = await response.Content.ReadAsStringAsync();
        // Only an empty body is left as default here; any other body must be JSON, or parsing
        // throws.
        return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone());
    }
}

/// <summary>
/// Every test class marked with this collection name shares one host, started once for the
/// collection, and the tests in it do not run in parallel.
/// </summary>
[CollectionDefinition("AuthenticationServer")]
public class AuthenticationServerCollection : ICollectionFixture<AuthenticationServerHost>
{
}
