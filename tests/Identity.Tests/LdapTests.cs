using BrareRa.Licensing;
using Hangfire;
using Identity.Configuration;
using Identity.EntityFramework;
using Identity.Jobs;
using Identity.Models.Ldap;
using Identity.Services;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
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
            var reloaded = host.ReloadedAsync();
            var created = await scope.ServiceProvider.GetRequiredService<IConfigurationService>().CreateLdapServerSettingAsync(Server("Directory"));
            Assert.True(created.Succeeded);
            await reloaded;

            var stored = await scope.ServiceProvider.GetRequiredService<LdapContext>().LdapAuthenticationOptions.AsNoTracking().SingleAsync(x => x.Id == "Directory");
            Assert.NotEqual("admin", stored.Password);
        }

        using (var scope = host.Services.CreateScope())
        {
            var ldap = scope.ServiceProvider.GetRequiredService<ILdapAuthenticationService>();
            var signedIn = await ldap.SignInAsync(@"MIDENO\alice", "alice-secret", null, false, "Ldap");
            Assert.True(signedIn.Succeeded);
            var user = signedIn.Value;
            Assert.Equal("Alice Archer", user.Identity.Name);
            Assert.Equal("alice@mideno.test", user.FindFirst("email").Value);
            Assert.Equal(["alice", "uid=alice,ou=people,dc=mideno,dc=test"], user.FindAll(ClaimTypes.NameIdentifier).Select(x => x.Value));

            var refused = await ldap.SignInAsync("alice", "wrong", null, false, "Ldap");
            Assert.IsType<LdapAuthenticationException>(Assert.Single(refused.Errors));
        }
    }
}
