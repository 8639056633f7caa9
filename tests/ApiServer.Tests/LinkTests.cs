/*
 * Walks the HAL links in five API answers through the shared running server. Each answer is asked
 * for as application/hal+json, and every href found is requested with GET and a full-access token.
 * The answers cover a page of systems, executing a named job, a page of health groups, and the
 * disk resources and top N of db01.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ApiServer.Tests;

/// <summary>
/// The HAL links of the APIs, through the running API server.
/// </summary>
[Collection("ApiServer")]
public class LinkTests(ApiServerHost host)
{
    [Fact]
    public async Task EveryLinkOfAnAnswerOfEachApiIsFollowed()
    {
        var db01 = await host.SystemIdAsync("db01");
        await FollowLinksAsync("/api/Systems?pageSize=3&page=2");
        await FollowLinksAsync("/api/plans/Jobs/ClearSystemModelInputCache/Execute", HttpMethod.Post);
        await FollowLinksAsync("/api/hre/Health/Groups?pageSize=1&page=2");
        await FollowLinksAsync($"/api/metrics/Systems/{db01}/Groups/Disk/Metrics/Busy/Resources?back=24&intervalSize=3600");
        await FollowLinksAsync($"/api/metrics/Systems/{db01}/Groups/Disk/Metrics/Busy/TopN/2?back=3600");
    }

    /// <summary>
    /// Each link of the answer and of its embedded resources is set and answers 200.
    /// </summary>
    private async Task FollowLinksAsync(string path, HttpMethod method = null)
    {
        // The JSONPath $.._links.* finds link relations at any depth, so links inside embedded
        // resources are checked too. A relation that holds an array is split into its separate
        // links.
        var links = (await host.GetJsonAsync(path, method, accept: "application/hal+json")).SelectTokens("$.._links.*")
            .SelectMany(x => x is JArray many ? many.ToList() : [x]).ToList();
        Assert.NotEmpty(links);
        foreach (var link in links)
        {
            var href = (string)(link as JObject)?["href"];
            Assert.False(href is null, $"{path}: a link of {link.Path} has no href");
            // Pairing the href with the status makes a failed comparison name the link that
            // failed.
            Assert.Equal((href, HttpStatusCode.OK), (href, await host.StatusAsync(HttpMethod.Get, href)));
        }
    }
}
