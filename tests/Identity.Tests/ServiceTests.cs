/*
 * Checks through the shared IdentityHost that the configuration service and the identity services
 * keep what they are given. The first test saves authentication settings, sees them come back
 * through the database-backed configuration, and shows that a rejected licence key leaves no key
 * or licence stored. The second test creates a claim, a role and a user in one scope and reads
 * them back in another. It ends with preference saves, where a list save replaces the earlier
 * values.
 */
using BrareRa.Licensing;
using Identity.Configuration;
using Identity.Models;
using Identity.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Identity.Tests;

[Collection("Identity")]
public class ServiceTests(IdentityHost host)
{
    [Fact]
    public async Task SettingsAreKeptAndReadIntoTheConfigurationAndEveryLicenceKeyIsRefused()
    {
        using (var scope = host.Services.CreateScope())
        {
            var configuration = scope.ServiceProvider.GetRequiredService<IConfigurationService>();
            // Local is expected before any save; no other test on the shared database saves a
            // mode.
            Assert.Equal(AuthenticationMode.Local, await configuration.GetAuthenticationModeAsync());

            // Started before the save so the reload the save causes is not missed.
            var reloaded = host.ReloadedAsync();
            Assert.True((await configuration.SaveAuthenticationModeAsync(AuthenticationMode.Local | AuthenticationMode.Ldap)).Succeeded);
            await reloaded;
            // Adding the Ldap flag surfaces in the configuration as the Ldap:Enabled key, holding
            // the string True.
            Assert.Equal("True", host.Configuration["Ldap:Enabled"]);

            reloaded = host.ReloadedAsync();
            Assert.True((await configuration.SaveDefaultAccessAsync("Viewer")).Succeeded);
            await reloaded;
            // Display errors are read back through the service, not the configuration, so no
            // reload wait is needed here.
            Assert.True((await configuration.SaveDisplayErrorsAsync(true)).Succeeded);
            Assert.True(await configuration.GetDisplayErrorsAsync());

            // The key is rejected with one InvalidLicenseException; afterwards neither a key nor a
            // licence is returned, but a hardware id still is.
            var saved = await configuration.SaveLicenseKeyAsync("AAAA-BBBB-CCCC");
            Assert.IsType<InvalidLicenseException>(Assert.Single(saved.Errors));
            Assert.Null(await configuration.GetLicenseKeyAsync());
            Assert.Null(await configuration.GetLicenseAsync());
            Assert.NotEmpty(await configuration.GetServerHardwareIdAsync());
        }

        // A new scope makes the options snapshot be built again from the reloaded configuration.
        using (var scope = host.Services.CreateScope())
        {
            Assert.Equal("Viewer", scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<LdapAuthenticationOptions>>().Value.DefaultAccess);
        }
    }

    [Fact]
    public async Task UsersRolesClaimsAndPreferencesAreKeptThroughTheirServices()
    {
        string id;
        using (var scope = host.Services.CreateScope())
        {
            var claims = scope.ServiceProvider.GetRequiredService<IClaimService<Claim>>();
            var roles = scope.ServiceProvider.GetRequiredService<RoleService<Role>>();
            var users = scope.ServiceProvider.GetRequiredService<UserService>();
            Assert.True((await claims.CreateAsync(new Claim { Type = "Permission", Value = "EditUsers", DisplayName = "Edit users" })).Succeeded);
            var role = new Role { Name = "Editors", Description = "Edit users" };
            Assert.True((await roles.CreateAsync(role)).Succeeded);
            // Spelled out in full because Claim alone in this file means the identity model's
            // claim entity.
            Assert.True((await roles.AddClaimAsync(role, new System.Security.Claims.Claim("Permission", "EditUsers"))).Succeeded);
            var user = new User { UserName = "carol", Email = "carol@mideno.test", FirstName = "Carol", LastName = "Clark" };
            Assert.True((await users.CreateAsync(user, "Carol-Passw0rd")).Succeeded);
            Assert.True((await users.AddToRoleAsync(user, "Editors")).Succeeded);
            // The id is kept so the second scope can find the user with fresh contexts.
            id = user.Id;
        }

        // New scope, new database contexts: the reads below come from the database, not from
        // entities tracked above.
        using (var scope = host.Services.CreateScope())
        {
            var claims = scope.ServiceProvider.GetRequiredService<IClaimService<Claim>>();
            var roles = scope.ServiceProvider.GetRequiredService<RoleService<Role>>();
            var users = scope.ServiceProvider.GetRequiredService<UserService>();
            Assert.Equal("Edit users", (await claims.FindAsync("Permission", "EditUsers")).DisplayName);
            var user = await users.FindByNameAsync("carol");
            Assert.Equal("Carol Clark", user.DisplayName);
            Assert.True(await users.CheckPasswordAsync(user, "Carol-Passw0rd"));
            Assert.Equal(["Editors"], await users.GetRolesAsync(user));
            Assert.Contains(await users.GetAllUsersAsync(), x => x.Id == id);
            // Loads the roles that have the user as a member, including the membership collection,
            // and expects exactly one role with exactly one claim.
            var userRoles = await roles.FindAsync(x => x.Users.Any(u => u.UserId == id), null, x => x.Users);
            Assert.Equal("EditUsers", Assert.Single(Assert.Single(userRoles).Claims).ClaimValue);

            // The list save sets both keys, and the single save then overwrites theme. The later
            // list save holds only page, yet the read expects only page=20, so a list save
            // replaces the whole set instead of merging into it.
            Assert.True((await users.SaveUserPreferencesAsync(id, [new() { Key = "theme", Value = "dark" }, new() { Key = "page", Value = "10" }])).Succeeded);
            Assert.True((await users.SaveUserPreferenceAsync(id, new Preference { Key = "theme", Value = "light" })).Succeeded);
            Assert.Equal("light", (await users.GetUserPreferenceAsync(id, "theme")).Value);
            Assert.True((await users.SaveUserPreferencesAsync(id, [new() { Key = "page", Value = "20" }])).Succeeded);
            Assert.Equal(["page=20"], (await users.GetUserPreferencesAsync(id)).Select(x => $"{x.Key}={x.Value}"));
        }
    }
}
