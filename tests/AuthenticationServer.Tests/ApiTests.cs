/*
 * Drives the authentication server's own API with access tokens from the browser client's
 * authorization-code flow, for the seeded admin or for a user a test creates, and checks status
 * codes and HAL bodies. Each test gets a fresh token through AccessTokenAsync and calls ApiAsync,
 * which sends it as a bearer and asks for application/hal+json, so lists arrive under _embedded
 * and links under _links. The users test depends on its own order: create, read, edit, sign in as
 * the new user, then delete. The last test adds a client-credentials token to show the permission
 * refusals.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;
using static AuthenticationServer.Tests.AuthenticationServerHost;

namespace AuthenticationServer.Tests;

/// <summary>
/// The API with bearer tokens of the browser client: the admin's carry the user's permissions
/// (through the plans API scope, whose resource asks for them).
/// </summary>
[Collection("AuthenticationServer")]
public class ApiTests
{
    /// <summary>
    /// Space-separated, as the authorize request's scope parameter takes them; every test acting as
    /// admin asks for this same set.
    /// </summary>
    private const string Scopes = "openid profile authapi.full_access capacityplansapi.read_access";

    [Fact]
    public async Task UsersAreListedCreatedEditedAndDeleted()
    {
        var token = await AccessTokenAsync(Scopes);
        // The anonymous object is sent as JSON; the id in the created user's body is the key for
        // every later call.
        var (created, user) = await ApiAsync(token, HttpMethod.Post, "/api/users", new { userName = "erin", password = "Erin-Passw0rd", email = "erin@mideno.test", firstName = "Erin", roles = new[] { "Administrator" } });
        Assert.Equal(HttpStatusCode.Created, created);
        var id = user.GetProperty("id").GetString();

        var (listed, users) = await ApiAsync(token, HttpMethod.Get, "/api/users");
        Assert.Equal(HttpStatusCode.OK, listed);
        Assert.Contains(users.GetProperty("_embedded").GetProperty("users").EnumerateArray(), x => x.GetProperty("userName").GetString() == "erin");
        Assert.Equal("Erin", (await ApiAsync(token, HttpMethod.Get, "/api/users/" + id)).Body.GetProperty("firstName").GetString());
        // The same route accepts the user name as well as the id, and both must resolve to the
        // same user.
        Assert.Equal(id, (await ApiAsync(token, HttpMethod.Get, "/api/users/erin")).Body.GetProperty("id").GetString());
        Assert.Contains("Administrator", (await ApiAsync(token, HttpMethod.Get, $"/api/users/{id}/roles")).Body.ToString());

        // PUT sends the whole user again, with its id in the body as well as in the path, changing
        // only the last name.
        var (edited, _) = await ApiAsync(token, HttpMethod.Put, "/api/users/" + id, new { id, userName = "erin", email = "erin@mideno.test", firstName = "Erin", lastName = "Evans", roles = new[] { "Administrator" } });
        Assert.Equal(HttpStatusCode.OK, edited);
        Assert.Equal("Evans", (await ApiAsync(token, HttpMethod.Get, "/api/users/erin")).Body.GetProperty("lastName").GetString());

        // A user changes their own password through the owner check, without the permission.
        var own = await AccessTokenAsync("openid authapi.full_access", "erin", "Erin-Passw0rd");
        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(own, HttpMethod.Post, $"/api/users/{id}/password", new { currentPassword = "Erin-Passw0rd", password = "Erin-Passw0rd-2" })).Status);
        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(own, HttpMethod.Put, "/api/Profile", new { email = "erin@mideno.test", firstName = "Erin", lastName = "Ellis" })).Status);
        Assert.Equal("Ellis", (await ApiAsync(own, HttpMethod.Get, "/api/Profile")).Body.GetProperty("lastName").GetString());
        Assert.Equal(HttpStatusCode.Forbidden, (await ApiAsync(own, HttpMethod.Get, "/api/users")).Status);

        // The delete answers 200, and the 404 for the same id afterwards is what proves the user
        // is gone.
        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(token, HttpMethod.Delete, "/api/users/" + id)).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await ApiAsync(token, HttpMethod.Get, "/api/users/" + id)).Status);
    }

    [Fact]
    public async Task RolesAreCreatedEditedAndDeletedWithTheirClaims()
    {
        var token = await AccessTokenAsync(Scopes);
        // Claims are sent as name and value pairs; the creation answer is not read, so the role is
        // fetched by name to learn its id.
        var (created, _) = await ApiAsync(token, HttpMethod.Post, "/api/roles", new { name = "Auditors", description = "Read", claims = new[] { new { name = "Permission", value = "hre.view" } } });
        Assert.Equal(HttpStatusCode.Created, created);
        var (_, role) = await ApiAsync(token, HttpMethod.Get, "/api/roles/Auditors");
        var id = role.GetProperty("id").GetString();
        Assert.Equal("hre.view", role.GetProperty("claims")[0].GetProperty("value").GetString());
        Assert.Contains((await ApiAsync(token, HttpMethod.Get, "/api/roles")).Body.GetProperty("_embedded").GetProperty("roles").EnumerateArray(), x => x.GetProperty("name").GetString() == "Auditors");

        // After this edit exactly one claim, metrics.view, must remain, so the PUT replaces the
        // claims list rather than adding to it.
        var (edited, _) = await ApiAsync(token, HttpMethod.Put, "/api/roles/" + id, new { id, name = "Auditors", description = "Read more", claims = new[] { new { name = "Permission", value = "metrics.view" } } });
        Assert.Equal(HttpStatusCode.OK, edited);
        var (_, after) = await ApiAsync(token, HttpMethod.Get, "/api/roles/" + id);
        Assert.Equal("Read more", after.GetProperty("description").GetString());
        Assert.Equal(["metrics.view"], after.GetProperty("claims").EnumerateArray().Select(x => x.GetProperty("value").GetString()));

        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(token, HttpMethod.Delete, "/api/roles/" + id)).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await ApiAsync(token, HttpMethod.Get, "/api/roles/" + id)).Status);
    }

    [Fact]
    public async Task ClaimsPermissionsAndPreferencesAreServed()
    {
        var token = await AccessTokenAsync(Scopes);
        var (_, claims) = await ApiAsync(token, HttpMethod.Get, "/api/claims");
        // The full claims list must include auth.edit.user, while the permissions list gives
        // claims of type Permission; the first one's integer id must fetch the same value back.
        Assert.Contains(claims.GetProperty("_embedded").GetProperty("claims").EnumerateArray(), x => x.GetProperty("value").GetString() == "auth.edit.user");
        var (_, permissions) = await ApiAsync(token, HttpMethod.Get, "/api/claims/permissions");
        var first = permissions.GetProperty("_embedded").GetProperty("claims")[0];
        Assert.Equal("Permission", first.GetProperty("type").GetString());
        Assert.Equal(first.GetProperty("value").GetString(), (await ApiAsync(token, HttpMethod.Get, "/api/claims/" + first.GetProperty("id").GetInt32())).Body.GetProperty("value").GetString());

        // The bulk PUT sends key and value pairs as a JSON array; the single-key PUT sends a bare
        // string, which ApiAsync turns into a text/plain body, and the read after it shows the
        // overwrite while page is still listed.
        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(token, HttpMethod.Put, "/api/Profile/Preferences", new[] { new { key = "theme", value = "dark" }, new { key = "page", value = "10" } })).Status);
        Assert.Equal(HttpStatusCode.OK, (await ApiAsync(token, HttpMethod.Put, "/api/Profile/Preferences/theme", "light")).Status);
        Assert.Equal("light", (await ApiAsync(token, HttpMethod.Get, "/api/Profile/Preferences/theme")).Body.GetProperty("value").GetString());
        Assert.Contains("page", (await ApiAsync(token, HttpMethod.Get, "/api/Profile/Preferences")).Body.ToString());
    }

    [Fact]
    public async Task EveryLinkOfTheUsersListAndOfTheAnswersItLinksToIsFollowed()
    {
        // Every link of the users list is fetched, then each link in those answers is fetched
        // once: followed.Add inside Where both records a link and filters out one already seen.
        var token = await AccessTokenAsync(Scopes);
        var (_, users) = await ApiAsync(token, HttpMethod.Get, "/api/users");
        var followed = new HashSet<string>();
        foreach (var href in Links(users))
        {
            var (status, answer) = await ApiAsync(token, HttpMethod.Get, href);
            // Comparing tuples puts the href into the failure message, so a failing link names
            // itself.
            Assert.Equal((href, HttpStatusCode.OK), (href, status));
            foreach (var next in Links(answer).Where(followed.Add))
            {
                Assert.Equal((next, HttpStatusCode.OK), (next, (await ApiAsync(token, HttpMethod.Get, next)).Status));
            }
        }
        // The list, its users and their roles, and (from a user) a role by its name.
        Assert.Contains(followed, x => x.EndsWith("/api/Users"));
        Assert.Contains(followed, x => x.Contains("/Roles/"));
    }

    /// <summary>
    /// The href of each HAL link of an answer and of its embedded resources; a link without one fails.
    /// </summary>
    private static IEnumerable<string> Links(JsonElement answer) => answer.ValueKind switch
    {
        JsonValueKind.Object => answer.EnumerateObject().SelectMany(x => x.Name != "_links" ? Links(x.Value)
            : x.Value.EnumerateObject().SelectMany<JsonProperty, JsonElement>(rel => rel.Value.ValueKind == JsonValueKind.Array ? rel.Value.EnumerateArray() : [rel.Value])
                .Select(link => Assert.IsType<string>(link.ValueKind == JsonValueKind.Object && link.TryGetProperty("href", out var href) ? href.GetString() : null))),
        JsonValueKind.Array => answer.EnumerateArray().SelectMany(Links),
        _ => [],
    };

    [Fact]
    public async Task TheLicenceKeyIsRefusedAndItsStatusAndTheHardwareIdAreServed()
    {
        var token = await AccessTokenAsync(Scopes);
        // A string body goes out as text/plain, so the key is sent raw; the refusal still answers
        // with JSON whose licenseType is Error.
        var (refused, error) = await ApiAsync(token, HttpMethod.Put, "/api/License", "AAAA-BBBB-CCCC");
        Assert.Equal(HttpStatusCode.BadRequest, refused);
        Assert.Equal("Error", error.GetProperty("licenseType").GetString());
        // No key has been accepted, so the status route answers 404, while the hardware id route
        // still answers with a non-empty id.
        Assert.Equal(HttpStatusCode.NotFound, (await ApiAsync(token, HttpMethod.Get, "/api/License/status")).Status);
        Assert.NotEmpty((await ApiAsync(token, HttpMethod.Get, "/api/License/Id")).Body.GetProperty("hardwareId").GetString());
    }

    [Fact]
    public async Task RequestsWithoutThePermissionForUnknownUsersOrWithInvalidInputAreRefused()
    {
        var token = await AccessTokenAsync(Scopes);
        // A random GUID names no user, so 404; a body with only an email is refused with 400.
        Assert.Equal(HttpStatusCode.NotFound, (await ApiAsync(token, HttpMethod.Get, "/api/users/" + Guid.NewGuid())).Status);
        Assert.Equal(HttpStatusCode.BadRequest, (await ApiAsync(token, HttpMethod.Post, "/api/users", new { email = "no-name@mideno.test" })).Status);

        // The test client's token has the API's scope but none of these permissions.
        var (_, tokens) = await PostAsync("/connect/token", new()
        {
            ["grant_type"] = "client_credentials", ["scope"] = "authapi.full_access", ["client_id"] = "devopstest", ["client_secret"] = "<devopstest-client-secret>",
        });
        // A client-credentials token carries the API scope but no user and no permissions, so
        // these calls give 403 rather than 401; a string that is not a token at all gives 401.
        var withoutPermissions = tokens.GetProperty("access_token").GetString();
        Assert.Equal(HttpStatusCode.Forbidden, (await ApiAsync(withoutPermissions, HttpMethod.Post, "/api/users", new { userName = "x", password = "X-Passw0rd" })).Status);
        Assert.Equal(HttpStatusCode.Forbidden, (await ApiAsync(withoutPermissions, HttpMethod.Get, "/api/ldap")).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await ApiAsync("not-a-token", HttpMethod.Get, "/api/users")).Status);
    }
}
