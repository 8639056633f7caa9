/*
 * Exercises LDAP sign-in and credential protection against the directory server at the address
 * IdentityHost names. One test goes end to end through the registered services: it saves a server
 * setting, waits for the configuration reload and then signs in. Another retires the protection
 * keys and checks that the queued job and the startup job protect the stored password again. The
 * remaining tests construct the authentication service directly, with options given in code
 * through a fixed snapshot, and keep the connection it opens so that its referral constraints can
 * be inspected.
 */
using BrareRa.Licensing;
using Hangfire;
using Identity.Configuration;
using Identity.EntityFramework;
using Identity.Jobs;
using Identity.Models.Ldap;
using Identity.Services;
using Identity.Stores;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using Xunit;

namespace Identity.Tests;

[Collection("Identity")]
public class LdapTests(IdentityHost host)
{
    /// <summary>
    /// Returns a new object on each call, so one test changing its entry cannot affect another.
    /// </summary>
    private static LdapServerOptions Server(string id) => new()
    {
        Id = id,
        Type = LdapServerType.OpenLdap,
        Host = IdentityHost.LdapHost,
        Port = IdentityHost.LdapPort,
        BaseDn = "dc=mideno,dc=test",
        SearchFilter = "uid={0}",
        Credentials = new LdapServerCredentials { BindDn = "cn=admin,dc=mideno,dc=test", Password = "admin" },
    };

    [Fact]
    public async Task AUserSignsInThroughAServerKeptInTheSettings()
    {
        using (var scope = host.Services.CreateScope())
        {
            // Taken before the save, because the token only signals reloads that happen after it
            // is obtained.
            var reloaded = host.ReloadedAsync();
            var created = await scope.ServiceProvider.GetRequiredService<IConfigurationService>().CreateLdapServerSettingAsync(Server("Directory"));
            Assert.True(created.Succeeded);
            await reloaded;

            // Read from the table without tracking, to check that the stored password is not the
            // plain value.
            var stored = await scope.ServiceProvider.GetRequiredService<LdapContext>().LdapAuthenticationOptions.AsNoTracking().SingleAsync(x => x.Id == "Directory");
            Assert.NotEqual("admin", stored.Password);
        }

        // A new scope, so the sign-in resolves options built from the reloaded configuration.
        using (var scope = host.Services.CreateScope())
        {
            var ldap = scope.ServiceProvider.GetRequiredService<ILdapAuthenticationService>();
            // The name carries a domain prefix. The assertions below expect two name identifier
            // claims, the bare uid and then the entry's DN, in that order.
            var signedIn = await ldap.SignInAsync(@"MIDENO\alice", "alice-secret", null, false, "Ldap");
            Assert.True(signedIn.Succeeded);
            var user = signedIn.Value;
            Assert.Equal("Alice Archer", user.Identity.Name);
            Assert.Equal("alice@mideno.test", user.FindFirst("email").Value);
            Assert.Equal(["alice", "uid=alice,ou=people,dc=mideno,dc=test"], user.FindAll(ClaimTypes.NameIdentifier).Select(x => x.Value));

            var refused = await ldap.SignInAsync("alice", "wrong", null, false, "Ldap");
            // Assert.Single fails on zero or several errors, so a wrong password must produce
            // exactly one error, of the LDAP exception type.
            Assert.IsType<LdapAuthenticationException>(Assert.Single(refused.Errors));
        }
    }

    [Fact]
    public async Task CredentialsOfARetiredKeyAreEncryptedAgainByTheQueuedAndTheStartupJob()
    {
        using var scope = host.Services.CreateScope();
        var configuration = scope.ServiceProvider.GetRequiredService<IConfigurationService>();
        // Reads the stored row in a scope of its own so that nothing cached in the test's scope
        // hides it. It checks that the row still unprotects to the plain password and returns
        // whether its key had expired.
        async Task<bool> ExpiredAsync(string id)
        {
            using var reading = host.Services.CreateScope();
            var stored = await reading.ServiceProvider.GetRequiredService<ILdapAuthenticationOptionsStore>().FindByIdAsync(id);
            var (options, expired) = reading.ServiceProvider.GetRequiredService<ILdapProtector>().Unprotect(stored);
            Assert.Equal("admin", options.Credentials.Password);
            return expired;
        }

        Assert.True((await configuration.CreateLdapServerSettingAsync(Server("Retiring"))).Succeeded);
        // After this, the first entry is protected by a revoked key, while the entry saved next
        // gets the new key.
        await host.RetireKeysAsync();
        Assert.True((await configuration.CreateLdapServerSettingAsync(Server("Fresh"))).Succeeded);
        Assert.True(await ExpiredAsync("Retiring"));
        Assert.False(await ExpiredAsync("Fresh"));

        // Reading the settings still returns the plain password of the expired entry. The
        // assertions after it expect a re-encryption job in the queue that lists the expired id
        // but not the fresh one.
        var servers = await configuration.GetLdapServerSettingsAsync();
        Assert.Equal("admin", servers.Single(x => x.Id == "Retiring").Credentials.Password);
        var queued = host.Jobs.GetMonitoringApi().EnqueuedJobs("default", 0, 10).Select(x => x.Value.Job).Last();
        Assert.Equal(typeof(EncryptExpiredLdapCredentials), queued.Type);
        // The ids are at index 1 because the job's first parameter is the perform context.
        var ids = (string[])queued.Args[1];
        Assert.Contains("Retiring", ids);
        Assert.DoesNotContain("Fresh", ids);
        // Runs the queued job's body directly with the ids it was queued with, since this host has
        // no Hangfire server.
        await host.RunAsync(context => scope.ServiceProvider.GetRequiredService<EncryptExpiredLdapCredentials>().ExecuteAsync(context, ids));
        Assert.False(await ExpiredAsync("Retiring"));

        // Revoking again makes the entry expired once more, this time for the startup job, which
        // receives no ids and has to find the expired entries itself.
        await host.RetireKeysAsync();
        Assert.True(await ExpiredAsync("Retiring"));
        await host.RunAsync(context => scope.ServiceProvider.GetRequiredService<EncryptExpiredLdapCredentialsOnStartup>().ExecuteAsync(context));
        Assert.False(await ExpiredAsync("Retiring"));
    }

    /// <summary>
    /// Returns the same instance for every name, so a test can hand the service fixed settings
    /// without touching the configuration.
    /// </summary>
    private sealed class Snapshot<T>(T value) : IOptionsSnapshot<T> where T : class
    {
        public T Value => value;

        public T Get(string name) => value;
    }

    /// <summary>
    /// The service with the settings given here, keeping the connection it opened.
    /// </summary>
    private sealed class Service(LdapAuthenticationOptions options, IServiceProvider services) : LdapAuthenticationService(
        new Snapshot<LdapAuthenticationOptions>(options), services.GetRequiredService<ILdapProtector>(),
        Options.Create(new IdentityOptions()), NullLogger<LdapAuthenticationService>.Instance)
    {
        public LdapConnection Connection { get; private set; }

        /// <summary>
        /// Keeps only the latest connection, overwriting it on each call; the cast throws if the
        /// base returns another ILdapConnection implementation.
        /// </summary>
        protected override ILdapConnection CreateConnection() => Connection = (LdapConnection)base.CreateConnection();
    }

    [Fact]
    public async Task ServersAreTriedInOrderEachWithItsOwnAttributesAndReferralSetting()
    {
        // The first entry has no bind credentials. The sign-in is still expected to succeed
        // through the second entry.
        var noCredentials = Server("NoCredentials");
        noCredentials.Credentials = null;
        var directory = Server("Directory");
        directory.FollowReferrals = true;
        // Maps the display name to the given-name attribute, which is why the identity name
        // asserted below is the first name only.
        directory.Attributes["DisplayName"] = "givenName";
        var ldap = new Service(new LdapAuthenticationOptions { Servers = [noCredentials, directory] }, host.Services);

        var signedIn = await ldap.SignInAsync("alice@mideno.test", "alice-secret", null, false, "Ldap");

        Assert.True(signedIn.Succeeded);
        Assert.Equal("Alice", signedIn.Value.Identity.Name);
        Assert.Equal("alice", signedIn.Value.FindFirst(ClaimTypes.NameIdentifier).Value);
        // The kept connection is the last one opened, so these checks see the second server's
        // settings: referrals are followed, and the referral handler binds with that server's
        // admin DN.
        Assert.True(ldap.Connection.Constraints.ReferralFollowing);
        Assert.Equal("cn=admin,dc=mideno,dc=test", ldap.Connection.Constraints.ReferralHandler.GetAuthProvider(IdentityHost.LdapHost, IdentityHost.LdapPort).Dn);

        // An empty server list yields a single error result instead of an exception.
        var none = await new Service(new LdapAuthenticationOptions(), host.Services).SignInAsync("alice", "alice-secret", null, false, "Ldap");
        Assert.Equal("No ldap servers were configured.", Assert.Single(none.Errors).Message);
    }

    [Fact]
    public async Task AnEmailUserNameIsSearchedAndKeptAsGivenWhenAllowed()
    {
        var directory = Server("Directory");
        // The search runs on mail rather than uid; with email user names allowed, the name
        // identifier is expected to be the address exactly as typed.
        directory.SearchFilter = "mail={0}";
        var ldap = new Service(new LdapAuthenticationOptions { AllowEmailUserNames = true, Servers = [directory] }, host.Services);

        var signedIn = await ldap.SignInAsync("bob@mideno.test", "bob-secret", null, false, "Ldap");

        Assert.True(signedIn.Succeeded);
        Assert.Equal("bob@mideno.test", signedIn.Value.FindFirst(ClaimTypes.NameIdentifier).Value);
        Assert.Null(signedIn.Value.FindFirst("phone_number"));
    }
}
