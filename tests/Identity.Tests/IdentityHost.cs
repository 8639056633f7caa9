/*
 * Builds, once per test collection, a service provider wired like the identity services of the
 * authentication server, against a PostgreSQL database that is dropped and recreated on start.
 * InitializeAsync must run before any helper. It resets the schema, builds a configuration whose
 * LDAP and SAML sections are read from that database, and registers the stores, services,
 * protector, jobs and Hangfire on in-memory storage. All tests in the collection share this one
 * provider and configuration. ReloadedAsync waits for a saved setting to reach the configuration,
 * RetireKeysAsync moves the protector onto a new key, and RunAsync calls a job body with a
 * hand-built Hangfire context.
 */
using AutoMapper.Extensions.ExpressionMapping;
using BrareRa.Licensing;
using Core.EntityFramework.Configuration;
using Hangfire;
using Hangfire.InMemory;
using Hangfire.Monitoring.Api.Configuration;
using Hangfire.Monitoring.Api.Extensions;
using Hangfire.Server;
using Identity.Configuration;
using Identity.EntityFramework;
using Identity.EntityFramework.Configuration;
using Identity.EntityFramework.Stores;
using Identity.Jobs;
using Identity.Models;
using Identity.Models.Ldap;
using Identity.Services;
using Identity.Stores;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

namespace Identity.Tests;

/// <summary>
/// The identity services on a database of their own, joined as the authentication server joins
/// them: the LDAP and SAML settings read into the configuration from the database, the stores,
/// services, protector and jobs; slapd from .ci/run on ldap://127.0.0.1:3389.
/// </summary>
public sealed class IdentityHost : IAsyncLifetime
{
    public const string LdapHost = "127.0.0.1";
    public const int LdapPort = 3389;

    /// <summary>
    /// Server, port and credentials come from the environment variable or the local default, but
    /// the database name is always overridden, so the drop-and-create below never touches the
    /// database named there.
    /// </summary>
    private static readonly string ConnectionString = new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("MIDENO_TEST_DB")
        ?? "Host=localhost;Port=5432;Database=mideno_tests;Username=mideno;Password=mideno") { Database = "mideno_tests_identity" }.ConnectionString;

    public ServiceProvider Services { get; private set; }

    public IConfigurationRoot Configuration { get; private set; }

    /// <summary>
    /// Jobs that the services enqueue land in this shared storage. Tests read them back through its
    /// monitoring API, and RunAsync builds its contexts over it.
    /// </summary>
    public InMemoryStorage Jobs { get; } = new();

    public async Task InitializeAsync()
    {
        await using (var context = new IdentityContext(new DbContextOptionsBuilder<IdentityContext>().UseNpgsql(ConnectionString).Options))
        {
            // Dropping first gives every run an empty schema, so rows left by an earlier run
            // cannot break lookups that expect a single setting per id.
            await context.Database.EnsureDeletedAsync();
            await context.Database.EnsureCreatedAsync();
        }

        // Built only after the schema exists, so the database-backed providers read from the fresh
        // tables.
        var builder = new ConfigurationBuilder()
            .AddEfLdapConfiguration((_, options) => options.UseNpgsql(ConnectionString))
            .AddEfSamlConfiguration((_, options) => options.UseNpgsql(ConnectionString));
        Configuration = builder.Build();

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(Configuration);
        // The source object itself is registered, taken from the builder, so services get the same
        // instance that feeds Configuration; Single throws if the builder holds none or more than
        // one.
        services.AddSingleton<IEfConfigurationSource<LdapContext>>(builder.Sources.OfType<EfLdapConfigurationSource>().Single());
        services.AddDbContext<IdentityContext>(options => options.UseNpgsql(ConnectionString));
        services.AddDbContext<LdapContext>(options => options.UseNpgsql(ConnectionString));
        services.AddAutoMapper(configuration => configuration.AddExpressionMapping(), typeof(UserStore).Assembly);
        // Keys are kept in a new temporary directory on each run, so every host starts with its
        // own key ring and the revocations made by RetireKeysAsync do not outlast it.
        services.AddDataProtection().PersistKeysToFileSystem(Directory.CreateTempSubdirectory());
        services.Configure<LdapAuthenticationOptions>(Configuration.GetSection("Ldap"));
        services.Configure<EncryptionOptions>(options => options.RefreshOnExpiration = true);
        services.AddIdentityCore<User>()
            .AddRoles<Role>()
            .AddUserStore<UserStore>()
            .AddRoleStore<RoleStore>()
            .AddUserManager<UserService>()
            .AddRoleManager<RoleService<Role>>();
        services.AddScoped<IClaimStore<Claim>, ClaimStore>();
        services.AddScoped<IClaimService<Claim>, ClaimService<Claim>>();
        services.AddScoped<ISettingsStore, SettingsStore>();
        services.AddScoped<ILdapAuthenticationOptionsStore, LdapAuthenticationOptionsStore>();
        services.AddSingleton<ILdapProtector, LdapProtector>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddScoped<IConfigurationService, ConfigurationService>();
        services.AddScoped<ILdapAuthenticationService, LdapAuthenticationService>();
        services.AddHangfire(configuration => configuration.UseStorage(Jobs));
        services.AddHangfireMonitoringServices();
        services.AddScoped<EncryptExpiredLdapCredentials>();
        // Only job types are registered here and no Hangfire server is added, so nothing runs by
        // itself; tests run jobs through RunAsync.
        services.AddJob<EncryptExpiredLdapCredentialsOnStartup>();
        Services = services.BuildServiceProvider();
    }

    public Task DisposeAsync() => Services.DisposeAsync().AsTask();

    /// <summary>
    /// Waits for the configuration to be read again after a saved change.
    /// </summary>
    public Task ReloadedAsync()
    {
        var reloaded = new TaskCompletionSource();
        // A reload token fires only for changes made after it was taken, so callers must call this
        // before saving. TrySetResult makes a repeated signal harmless, and WaitAsync fails with
        // TimeoutException after ten seconds without a reload.
        Configuration.GetReloadToken().RegisterChangeCallback(_ => reloaded.TrySetResult(), null);
        return reloaded.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Revokes every data protection key, as an expired key ring would leave them, and waits until
    /// the key ring is read again (in the background) so that a new key protects.
    /// </summary>
    public async Task RetireKeysAsync()
    {
        var protector = Services.GetRequiredService<ILdapProtector>();
        LdapServerOptions Probe(string password) => new() { Credentials = new LdapServerCredentials { Password = password } };
        // Protected under the key that is current before revocation, so unprotecting it later
        // reports Expired once the key ring has been read again.
        var protectedBefore = protector.Protect(Probe("probe")).Credentials.Password;
        Services.GetRequiredService<IKeyManager>().RevokeAllKeys(DateTimeOffset.UtcNow, "retired");
        // Polls at most 100 times at 50 ms, about five seconds. It returns without error even if
        // Expired never turns true, leaving that case to the caller's assertions.
        for (var i = 0; i < 100 && !protector.Unprotect(Probe(protectedBefore)).Expired; i++)
            await Task.Delay(50);
    }

    /// <summary>
    /// Runs a job as Hangfire would, with a context of its own.
    /// </summary>
    public async Task RunAsync(Func<PerformContext, Task> job)
    {
        using var connection = Jobs.GetConnection();
        // The job gets the fixed id "1", no job description, a creation time of now and a token
        // that is never cancelled.
        await job(new PerformContext(Jobs, connection, new BackgroundJob("1", null, DateTime.UtcNow), new JobCancellationToken(false)));
    }
}

/// <summary>
/// Test classes that carry this collection name share one IdentityHost and, under xUnit's
/// collection rules, do not run in parallel with each other.
/// </summary>
[CollectionDefinition("Identity")]
public class IdentityCollection : ICollectionFixture<IdentityHost>
{
}
