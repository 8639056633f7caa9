/*
 * Runs sign-in through the two external schemes end to end against the shared authentication
 * server host. Each test first saves the scheme's settings through the admin API. It waits for the
 * configuration reload those settings cause, and checks that the login page then offers the
 * scheme. A browser client then runs the authorization flow, with the external challenge and its
 * callback in place of the password form. The user the sign-in created is read back through
 * UserService to check its email, roles and logins. For SAML the test hosts its own small identity
 * provider and signs the assertion the server must accept.
 */
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using System.Net.Http.Headers;
using Identity.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AuthenticationServer.Tests.AuthenticationServerHost;

namespace AuthenticationServer.Tests;

[Collection("AuthenticationServer")]
public class ExternalSignInTests(AuthenticationServerHost host)
{
    [Fact]
    public async Task AnLdapUserSignsInThroughTheLdapSchemeAndIsCreatedWithTheDefaultAccess()
    {
        // The LDAP settings as an administrator keeps them through the API.
        var token = await AccessTokenAsync("openid authapi.full_access capacityplansapi.read_access");
        // The server entry is saved under the display name that the GET by name and the error text
        // further down both use.
        Assert.Equal(HttpStatusCode.Created, (await ApiAsync(token, HttpMethod.Post, "/api/ldap/Servers", new
        {
            displayName = "Directory", type = "OpenLdap", host = "127.0.0.1", port = 3389, baseDn = "dc=mideno,dc=test", searchFilter = "uid={0}",
            credentials = new { bindDn = "cn=admin,dc=mideno,dc=test", password = "admin" },
        })).Status);
        // The settings are saved one by one, each reloading the configuration; the errors' display and then the default
        // access come after the mode.
        var reloaded = host.ReloadedAsync(x => x["Ldap:Enabled"] == "True" && x["Ldap:DisplayLdapErrors"] == "True" && x["Ldap:DefaultAccess"] == "Analyst");
        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(token, HttpMethod.Put, "/api/ldap", new { enabled = true, displayLdapErrors = true, defaultAccess = "Analyst" })).Status);
        await reloaded;
        Assert.Contains("\"host\":\"127.0.0.1\"", (await ApiAsync(token, HttpMethod.Get, "/api/ldap/Servers/Directory")).Body.ToString());
        Assert.Contains("Directory", (await ApiAsync(token, HttpMethod.Get, "/api/ldap")).Body.ToString());

        using var browser = Browser();
        // The scheme appears on the login page only once the reload has landed. The option's value
        // is the provider name posted in the forms below.
        Assert.Contains("value=\"Ldap\"", await browser.GetStringAsync("/Account/Login"));
        // With DisplayLdapErrors saved as true, a refused directory bind is shown to the user,
        // prefixed with the server's display name and a dash.
        using var refused = await PostFormAsync(browser, "/Account/Login", "/External/Challenge",
            new() { ["UserName"] = "alice", ["Password"] = "wrong", ["Provider"] = "Ldap", ["ReturnUrl"] = "/Grants" });
        Assert.Contains("Directory - ", await refused.Content.ReadAsStringAsync());

        // From the browser client's authorization request, back to the client with a code.
        var (code, _) = await AuthorizeAsync(browser, "openid", signIn: async returnUrl =>
        {
            using var challenged = await PostFormAsync(browser, "/Account/Login", "/External/Challenge",
                new() { ["UserName"] = "alice", ["Password"] = "alice-secret", ["Provider"] = "Ldap", ["ReturnUrl"] = returnUrl });
            // A redirect rather than a re-rendered page shows the challenge accepted the
            // credentials.
            Assert.Equal(HttpStatusCode.Redirect, challenged.StatusCode);
            return await browser.GetAsync(challenged.Headers.Location);
        });
        Assert.NotEmpty(code);

        // The user was created by the sign-in itself; it is read through a new scope of the host's
        // container.
        using var scope = host.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserService>();
        var alice = await users.FindByNameAsync("alice");
        Assert.Equal("alice@mideno.test", alice.Email);
        // The only role is the DefaultAccess value saved above.
        Assert.Equal(["Analyst"], await users.GetRolesAsync(alice));
        Assert.Contains(await users.GetLoginsAsync(alice), x => x.LoginProvider == "Ldap");

        // A local account that holds bob's email is not handed to bob's directory login.
        Assert.Equal(HttpStatusCode.Created, (await ApiAsync(token, HttpMethod.Post, "/api/users", new { userName = "robert", password = "Robert-Passw0rd", email = "bob@mideno.test" })).Status);
        // A separate browser, so the first user's session cookie plays no part.
        using var bobBrowser = Browser();
        using var challengedBob = await PostFormAsync(bobBrowser, "/Account/Login", "/External/Challenge",
            new() { ["UserName"] = "bob", ["Password"] = "bob-secret", ["Provider"] = "Ldap", ["ReturnUrl"] = "/Grants" });
        using var callback = await bobBrowser.GetAsync(challengedBob.Headers.Location);
        // The callback refuses to match the account by email and shows this error instead of
        // signing in.
        Assert.Contains("An account with this email already exists", await callback.Content.ReadAsStringAsync());
        // The local account is left without any external login.
        Assert.Empty(await users.GetLoginsAsync(await users.FindByNameAsync("robert")));
    }

    /// <summary>
    /// The test plays the identity provider: it serves its metadata, reads the authentication request
    /// the browser brings, and posts back a response with a signed assertion.
    /// </summary>
    [Fact]
    public async Task ASamlUserSignsInThroughTheSamlSchemeWithTheProvidersSignedAssertion()
    {
        // The key signs the assertion; its certificate is published in the metadata so the server
        // can check that signature.
        using var key = RSA.Create(2048);
        // Validity runs from a day before to a day after now, so small clock differences do not
        // matter.
        using var certificate = new CertificateRequest("CN=test-idp", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the OS choose a free port, so the real address is only known after the host
        // starts.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var idp = builder.Build();
        // Captured by the metadata lambda and read on each request, so it can be filled in after
        // StartAsync.
        string idpUrl = null;
        // The metadata gives the entity ID, the signing certificate as base64 DER, and the SSO
        // location with the HTTP-Redirect binding. These are what the server needs to build its
        // challenge and verify the response.
        idp.MapGet("/metadata", () => Results.Content(
            $"<EntityDescriptor xmlns=\"urn:oasis:names:tc:SAML:2.0:metadata\" entityID=\"{idpUrl}/idp\"><IDPSSODescriptor protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\">" +
            $"<KeyDescriptor use=\"signing\"><KeyInfo xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><X509Data><X509Certificate>{Convert.ToBase64String(certificate.RawData)}</X509Certificate></X509Data></KeyInfo></KeyDescriptor>" +
            $"<SingleSignOnService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect\" Location=\"{idpUrl}/sso\"/></IDPSSODescriptor></EntityDescriptor>", "application/xml"));
        await idp.StartAsync();
        // Only one URL is configured, so Single gives the bound address with its chosen port.
        idpUrl = idp.Urls.Single();

        var token = await AccessTokenAsync("openid authapi.full_access capacityplansapi.read_access");
        // Waits until both the mode and the metadata URL are in the reloaded configuration.
        var reloaded = host.ReloadedAsync(x => x["Saml:Enabled"] == "True" && x["Saml:MetadataUrl"] != null);
        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(token, HttpMethod.Put, "/api/saml", new
        {
            enabled = true, entityId = "http://localhost:3702/saml", metadataUrl = idpUrl + "/metadata", providerType = "Generic", defaultAccess = "Analyst",
        })).Status);
        await reloaded;

        using var browser = Browser();
        Assert.Contains("value=\"Saml\"", await browser.GetStringAsync("/Account/Login"));
        // From the browser client's authorization request, back to the client with a code.
        var (code, _) = await AuthorizeAsync(browser, "openid", signIn: returnUrl => SamlSignInAsync(browser, key, idpUrl, returnUrl));
        Assert.NotEmpty(code);

        using var scope = host.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserService>();
        var sam = await users.FindByNameAsync("sam");
        // The email and first name come from the assertion's email and givenName attributes.
        Assert.Equal("sam@mideno.test", sam.Email);
        Assert.Equal("Sam", sam.FirstName);
        Assert.Equal(["Analyst"], await users.GetRolesAsync(sam));

        // The settings and this service provider's metadata as the API serves them.
        Assert.Contains("\"enabled\":true", (await ApiAsync(token, HttpMethod.Get, "/api/saml")).Body.ToString());
        // The provider defaults and info are read for another provider type, independently of the
        // saved settings.
        Assert.Contains("firstName", (await ApiAsync(token, HttpMethod.Get, "/api/saml/provider-defaults?type=Okta")).Body.ToString());
        Assert.Contains("Okta Identity Provider", (await ApiAsync(token, HttpMethod.Get, "/api/saml/provider-info?type=Okta")).Body.ToString());
        // The service provider's metadata is XML, so it is read as a string with a plain client
        // carrying the bearer token, not as a JSON body.
        using var api = new HttpClient { BaseAddress = new Uri(Url) };
        api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Assert.Contains("entityID=\"http://localhost:3702/saml\"", await api.GetStringAsync("/api/saml/metadata"));
    }

    /// <summary>
    /// The SAML sign-in: the challenge's authentication request read as the identity provider,
    /// answered with a signed assertion for sam, and the sign-in site's callback.
    /// </summary>
    private static async Task<HttpResponseMessage> SamlSignInAsync(HttpClient browser, RSA key, string idpUrl, string returnUrl)
    {
        // Only the provider and return URL are posted; the identity provider, played by this
        // method, does the sign-in.
        using var challenged = await PostFormAsync(browser, "/Account/Login", "/External/Challenge", new() { ["Provider"] = "Saml", ["ReturnUrl"] = returnUrl });
        // The challenge redirects to the SSO location taken from the metadata, which shows the
        // server fetched it.
        Assert.StartsWith(idpUrl + "/sso", challenged.Headers.Location!.ToString());
        var query = QueryHelpers.ParseQuery(challenged.Headers.Location.Query);
        // With the HTTP-Redirect binding the request travels DEFLATE-compressed and base64-encoded
        // in the query. ParseQuery has already removed the URL encoding, so base64 decoding and
        // raw inflating give back the XML.
        using var inflated = new StreamReader(new DeflateStream(new MemoryStream(Convert.FromBase64String(query["SAMLRequest"])), CompressionMode.Decompress));
        var request = new XmlDocument();
        request.LoadXml(await inflated.ReadToEndAsync());
        // The address to post the response to comes from the request itself.
        var acs = request.DocumentElement!.GetAttribute("AssertionConsumerServiceURL");

        // PreserveWhitespace keeps the serialized response the same text that was signed, so the
        // digest still matches on the server.
        var response = new XmlDocument { PreserveWhitespace = true };
        // InResponseTo echoes the request's ID, tying this response to the server's own request.
        response.LoadXml(
            $"<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_r1\" Version=\"2.0\" InResponseTo=\"{request.DocumentElement.GetAttribute("ID")}\">" +
            $"<saml:Assertion ID=\"_a1\" Version=\"2.0\"><saml:Issuer>{idpUrl}/idp</saml:Issuer><saml:Subject><saml:NameID>sam</saml:NameID></saml:Subject>" +
            "<saml:AttributeStatement><saml:Attribute Name=\"email\"><saml:AttributeValue>sam@mideno.test</saml:AttributeValue></saml:Attribute>" +
            "<saml:Attribute Name=\"givenName\"><saml:AttributeValue>Sam</saml:AttributeValue></saml:Attribute></saml:AttributeStatement></saml:Assertion></samlp:Response>");
        // Found by local name and the assertion namespace, so the prefix used does not matter.
        var assertion = (XmlElement)response.GetElementsByTagName("Assertion", "urn:oasis:names:tc:SAML:2.0:assertion")[0]!;
        // Only the assertion is signed, not the enclosing response.
        var signed = new SignedXml(assertion) { SigningKey = key };
        // The reference points at the assertion's ID attribute. The enveloped transform leaves the
        // signature out of the digest, so inserting it inside the assertion afterwards does not
        // change it.
        var reference = new Reference("#_a1");
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        reference.AddTransform(new XmlDsigExcC14NTransform());
        signed.AddReference(reference);
        signed.ComputeSignature();
        // Inserted right after the first child, the Issuer, which is where the SAML assertion
        // schema puts the signature.
        assertion.InsertAfter(response.ImportNode(signed.GetXml(), true), assertion.FirstChild);

        // RelayState is returned exactly as the server put it in the redirect.
        using var posted = await browser.PostAsync(acs, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["SAMLResponse"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(response.OuterXml)), ["RelayState"] = query["RelayState"],
        }));
        // The service provider answers the post with a redirect, which is followed to continue the
        // authorization flow.
        Assert.Equal(HttpStatusCode.Redirect, posted.StatusCode);
        return await browser.GetAsync(posted.Headers.Location);
    }
}
