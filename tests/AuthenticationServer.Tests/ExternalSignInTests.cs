using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Identity.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AuthenticationServer.Tests.AuthenticationServerHost;

namespace AuthenticationServer.Tests;

[Collection("AuthenticationServer")]
public class ExternalSignInTests(AuthenticationServerHost host)
{
    private static async Task<HttpStatusCode> ApiAsync(string token, HttpMethod method, string path, object body)
    {
        using var client = new HttpClient { BaseAddress = new Uri(Url) };
        using var request = new HttpRequestMessage(method, path) { Content = JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await client.SendAsync(request);
        return response.StatusCode;
    }

    [Fact]
    public async Task AnLdapUserSignsInThroughTheLdapSchemeAndIsCreatedWithTheDefaultAccess()
    {
        // The LDAP settings as an administrator keeps them through the API.
        var token = await AccessTokenAsync("openid authapi.full_access capacityplansapi.read_access");
        Assert.Equal(HttpStatusCode.Created, await ApiAsync(token, HttpMethod.Post, "/api/ldap/Servers", new
        {
            displayName = "Directory", type = "OpenLdap", host = "127.0.0.1", port = 3389, baseDn = "dc=mideno,dc=test", searchFilter = "uid={0}",
            credentials = new { bindDn = "cn=admin,dc=mideno,dc=test", password = "admin" },
        }));
        var reloaded = new TaskCompletionSource();
        var configuration = host.Services.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>();
        Microsoft.Extensions.Primitives.ChangeToken.OnChange(configuration.GetReloadToken, () => { if (configuration["Ldap:Enabled"] == "True") reloaded.TrySetResult(); });
        Assert.Equal(HttpStatusCode.OK, await ApiAsync(token, HttpMethod.Put, "/api/ldap", new { enabled = true, displayLdapErrors = true, defaultAccess = "Analyst" }));
        await reloaded.Task.WaitAsync(TimeSpan.FromSeconds(10));

        using var browser = Browser();
        Assert.Contains("value=\"Ldap\"", await browser.GetStringAsync("/Account/Login"));
        using var refused = await PostFormAsync(browser, "/Account/Login", "/External/Challenge",
            new() { ["UserName"] = "alice", ["Password"] = "wrong", ["Provider"] = "Ldap", ["ReturnUrl"] = "/Grants" });
        Assert.Contains("Directory - ", await refused.Content.ReadAsStringAsync());

        using var challenged = await PostFormAsync(browser, "/Account/Login", "/External/Challenge",
            new() { ["UserName"] = "alice", ["Password"] = "alice-secret", ["Provider"] = "Ldap", ["ReturnUrl"] = "/Grants" });
        Assert.Equal(HttpStatusCode.Redirect, challenged.StatusCode);
        using var callback = await browser.GetAsync(challenged.Headers.Location);
        Assert.Equal(HttpStatusCode.Redirect, callback.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("/Grants")).StatusCode);

        using var scope = host.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserService>();
        var alice = await users.FindByNameAsync("alice");
        Assert.Equal("alice@mideno.test", alice.Email);
        Assert.Equal(["Analyst"], await users.GetRolesAsync(alice));
        Assert.Contains(await users.GetLoginsAsync(alice), x => x.LoginProvider == "Ldap");
    }
}
