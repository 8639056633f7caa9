using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using Core.EntityFramework.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using Predictor.EntityFramework;
using Xunit;

namespace ApiServer.Tests;

/// <summary>
/// The API server as its Program builds it, started on its port 3706 after migrating and seeding
/// as Program.Main does, against PostgreSQL and the engine stand-in that .ci/run starts. The token
/// issuer (discovery and keys) runs on loopback in the test.
/// </summary>
public sealed class ApiServerHost : IAsyncLifetime
{
    private readonly RsaSecurityKey _key = new(RSA.Create(2048)) { KeyId = "k1" };
    private WebApplication _issuer;
    private IWebHost _server;
    private string _authority;

    public const string FullAccess = "capacitymanagement.full_access";

    public static readonly string[] AllPermissions =
    [
        "predictor.view.plans", "predictor.edit.plans", "predictor.view.config", "predictor.edit.config", "hre.view", "hre.edit.pricing",
        "monitor.view.systems", "admin.services", "license.edit", "predictor.view.datasource", "predictor.edit.datasource",
    ];

    /// <summary>
    /// Where the program writes its audit log.
    /// </summary>
    public string AuditDirectory { get; } = Path.Combine(Path.GetTempPath(), "mideno-audit-" + Guid.NewGuid().ToString("N"));

    public HttpClient Client { get; } = new() { BaseAddress = new Uri("http://127.0.0.1:3706") };

    public async Task InitializeAsync()
    {
        var issuer = WebApplication.CreateBuilder();
        issuer.WebHost.UseUrls("http://127.0.0.1:0");
        _issuer = issuer.Build();
        _issuer.MapGet("/.well-known/openid-configuration", () => Results.Json(new Dictionary<string, object>
        {
            ["issuer"] = _authority,
            ["jwks_uri"] = _authority + "/keys",
        }));
        var parameters = _key.Rsa.ExportParameters(false);
        _issuer.MapGet("/keys", () => Results.Json(new
        {
            keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = _key.KeyId,
                n = Base64UrlEncoder.Encode(parameters.Modulus), e = Base64UrlEncoder.Encode(parameters.Exponent) } }
        }));
        await _issuer.StartAsync();
        _authority = _issuer.Urls.Single();

        var database = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("MIDENO_TEST_DB")
            ?? "Host=localhost;Port=5432;Database=mideno_tests;Username=mideno;Password=mideno") { Database = "mideno_tests_api" }.ConnectionString;
        // The program reads its settings from its settings file and the environment only; outside
        // Production it also serves its API documents.
        Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "Development");
        Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", database);
        Environment.SetEnvironmentVariable("Authentication__Authority", _authority);
        Environment.SetEnvironmentVariable("Authentication__RequireHttpsMetadata", "false");
        Environment.SetEnvironmentVariable("Authentication__Issuers__0", _authority);
        Environment.SetEnvironmentVariable("AnalyticService__Host", "127.0.0.1");
        Environment.SetEnvironmentVariable("Audit__Enabled", "true");
        Environment.SetEnvironmentVariable("Audit__AuditLogFilePath", Path.Combine(AuditDirectory, "audit-.log"));
        NpgsqlConnection.ClearAllPools();

        // As Program.Main does before it builds the host.
        typeof(Api.Server.Program).GetMethod("ConfigureAuditLogging", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.Invoke(null, [null]);

        _server = Api.Server.Program.BuildHost([]);
        using (var scope = _server.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<PredictorContext>();
            await context.Database.EnsureDeletedAsync();
            await context.Database.MigrateAsync();
            await scope.ServiceProvider.GetRequiredService<IDatabaseSeeder>().PopulateDatabaseAsync();
        }
        await _server.StartAsync();

        // The startup jobs fill the hardware catalogue and the systems in the background.
        for (var i = 0; i < 60 && !await ReadyAsync(); i++)
            await Task.Delay(500);
    }

    private async Task<bool> ReadyAsync()
    {
        using var context = _server.Services.CreateScope();
        var predictor = context.ServiceProvider.GetRequiredService<PredictorContext>();
        return await predictor.Systems.AnyAsync(x => x.Name == "db01") && await predictor.Set<Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition>().AnyAsync();
    }

    public async Task DisposeAsync()
    {
        await _server.StopAsync();
        _server.Dispose();
        await _issuer.DisposeAsync();
    }

    /// <summary>
    /// A signed access token from the test's issuer with the given scope and permissions.
    /// </summary>
    public string Token(string scope, params string[] permissions) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = _authority,
        TokenType = "at+jwt",
        Subject = new ClaimsIdentity([new Claim("sub", "alice"), new Claim("scope", scope), .. permissions.Select(x => new Claim("Permission", x))]),
        Expires = DateTime.UtcNow.AddHours(1),
        SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.RsaSha256),
    });

    /// <summary>
    /// A request with a token that carries every scope and permission; the reply must be a success.
    /// </summary>
    public async Task<Newtonsoft.Json.Linq.JToken> GetJsonAsync(string path, HttpMethod method = null, object body = null, string accept = null)
    {
        using var response = await SendAsync(method ?? HttpMethod.Get, path, Token(FullAccess, AllPermissions),
            body == null ? null : new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json"), accept);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{method ?? HttpMethod.Get} {path}: {(int)response.StatusCode} {text}");
        return string.IsNullOrEmpty(text) ? null : Newtonsoft.Json.Linq.JToken.Parse(text);
    }

    /// <summary>
    /// Follows a job through the jobs API until it has ended, and gives its last status.
    /// </summary>
    public async Task<string> WaitForJobAsync(int jobId)
    {
        string status = null;
        for (var i = 0; i < 60 && status is not ("Succeeded" or "Failed" or "Deleted"); i++)
        {
            await Task.Delay(500);
            status = (string)(await GetJsonAsync($"/api/plans/Jobs/{jobId}"))["status"];
        }
        return status;
    }

    public async Task<string> SystemIdAsync(string name) =>
        (string)(await GetJsonAsync("/api/Systems?pageSize=100")).Single(x => (string)x["name"] == name)["id"];

    /// <summary>
    /// The status that a request with a token carrying every scope and permission is answered with.
    /// </summary>
    public async Task<HttpStatusCode> StatusAsync(HttpMethod method, string path, HttpContent content = null)
    {
        using var response = await SendAsync(method, path, Token(FullAccess, AllPermissions), content);
        return response.StatusCode;
    }

    public async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string token = null, HttpContent content = null, string accept = null)
    {
        using var request = new HttpRequestMessage(method, path) { Content = content };
        if (token != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (accept != null)
            request.Headers.Accept.ParseAdd(accept);
        return await Client.SendAsync(request);
    }
}

[CollectionDefinition("ApiServer")]
public class ApiServerCollection : ICollectionFixture<ApiServerHost>
{
}
