using Microsoft.Extensions.DependencyInjection;
using MqConnector;
using MqConnector.Configuration.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MqConnector.Tests;

/// <summary>
/// 003's request/response against the analytic engine stand-in that .ci/run starts on
/// 127.0.0.1:5672 (queues as in stubs/AnalyticEngine/appsettings.json).
/// </summary>
public sealed class MqServiceTests : IDisposable
{
    private readonly ServiceProvider _provider;
    private readonly IMqService _service;

    public MqServiceTests()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddMqConnector().AddConnector(options =>
        {
            options.Host = "127.0.0.1";
            options.Port = 5672;
            options.Receiver = new Configuration.MqReceiverOptions { MessageTimeout = 10000, OpenTimeout = 5000 };
        });
        _provider = services.BuildServiceProvider();
        _service = _provider.GetRequiredService<IMqService>();
    }

    public void Dispose() => _provider.Dispose();

    [Fact]
    public async Task RequestIsAnswered()
    {
        var reply = JObject.Parse(await _service.SendAsync(
            """{"request":"execute-script","requestParams":{"category":"DAS Retrieval Scripts","view":"System Attributes"}}""",
            "analytic.requests"));

        Assert.Equal("OK", (string)reply["Status"]);
        Assert.Equal("engine-a", (string)reply["Host"]);
        Assert.Contains("db01", reply["Result"]["Rows"].Select(x => (string)x[0]));
    }

    [Fact]
    public async Task BroadcastCollectsOneReplyPerHost()
    {
        var result = await _service.SendAsync("""{"request":"get-status"}""", 2, "analytic.control", TimeSpan.FromSeconds(10));

        Assert.True(result.Succeeded);
        Assert.Equal(["engine-a", "engine-b"], result.Responses.Select(x => (string)JObject.Parse(x)["Host"]).Order());
    }

    [Fact]
    public async Task RequestTimesOutWhenNothingAnswers()
    {
        var result = await _service.SendAsync("""{"request":"get-status"}""", 1, "nobody.listens", TimeSpan.FromMilliseconds(500));
        Assert.True(result.TimedOut);
        Assert.Empty(result.Responses);

        // Fewer hosts than expected: the replies that came are kept.
        var partial = await _service.SendAsync("""{"request":"get-status"}""", 3, "analytic.control", TimeSpan.FromSeconds(2));
        Assert.True(partial.TimedOut);
        Assert.Equal(2, partial.Responses.Count());
    }

    [Fact]
    public async Task ConcurrentRequestsAreAllAnswered()
    {
        // A reply must be settled before its waiting caller disposes it, or the connection drops
        // and every request in flight times out.
        // One reply awaited of two: the second comes while its request is ending.
        var replies = await Task.WhenAll(Enumerable.Range(0, 400).Select(i => Task.Run(() => _service.SendAsync(
            """{"request":"get-status"}""", 1 + i % 2, "analytic.control", TimeSpan.FromSeconds(10)))));

        Assert.All(replies, x => Assert.True(x.Succeeded));
    }
}
