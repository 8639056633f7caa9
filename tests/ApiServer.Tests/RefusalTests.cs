/*
 * Checks that the shared API server answers 401 when no token is sent and 403 when a token has
 * another API's scope or a permission the action does not name. It also checks that the generated
 * API document lists a path of each of the four APIs.
 */
using System.Net;
using Xunit;

namespace ApiServer.Tests;

[Collection("ApiServer")]
public class RefusalTests(ApiServerHost host)
{
    [Fact]
    public async Task PoliciesRefuseMissingTokensScopesAndPermissions()
    {
        // With no bearer token at all the request is unauthenticated, so 401 rather than 403; the
        // next request, with full access and the systems view permission, shows the same path is
        // reachable.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.SendAsync(HttpMethod.Get, "/api/Systems")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.SendAsync(HttpMethod.Get, "/api/Systems", host.Token(ApiServerHost.FullAccess, "monitor.view.systems"))).StatusCode);
        // A scope of another API, and a permission that the action does not name.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.SendAsync(HttpMethod.Get, "/api/plans/Plans", host.Token("hreapi.read_access", "predictor.view.plans"))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await host.SendAsync(HttpMethod.Get, "/api/hre/Thresholds", host.Token(ApiServerHost.FullAccess, "predictor.view.plans"))).StatusCode);
        // Making a plan from the demands takes the permission to edit plans, as making any plan does.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.SendAsync(HttpMethod.Post, "/api/plans/DemandPlans", host.Token(ApiServerHost.FullAccess, "predictor.view.plans"),
            new StringContent("{}", System.Text.Encoding.UTF8, "application/json"))).StatusCode);
    }

    [Fact]
    public async Task ApiDocsShowTheFourApis()
    {
        // The document's paths object is read as a JObject so its property names, the route
        // templates, can be compared literally, placeholders included.
        var paths = ((Newtonsoft.Json.Linq.JObject)(await host.GetJsonAsync("/api/docs/v1/swagger.json"))["paths"]).Properties().Select(x => x.Name).ToList();
        Assert.All(new[] { "/api/Systems", "/api/plans/Plans", "/api/hre/Thresholds", "/api/metrics/Systems/{id}/Availability" }, x => Assert.Contains(x, paths));
    }
}
