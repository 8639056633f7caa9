/*
 * Checks the shared API middleware on small apps built per test. StartAsync wires exception
 * handling, request logging with bodies and forwarded-path handling, in that order, around a few
 * endpoints and one controller on an in-memory test server. The tests read the JSON error bodies
 * in production and in development, and the path base and host taken from forwarding headers. They
 * also check comma-separated query values bound to a list, and Kestrel binding to an endpoint from
 * configuration. A static counter shared by all the apps records how often the failing endpoint
 * runs.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Sockets;
using Core.Api.Extensions;
using Core.Api.Middleware;
using Core.Api.Mvc;
using Core.Attributes;
using Core.Exceptions;
using Extensions.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CoreApi.Tests;

/// <summary>
/// Joins the bound values with "+" so the response shows both the split and the order:
/// "ids=db01,db02&amp;ids=db03" gives "db01+db02+db03".
/// </summary>
[Route("systems")]
public class SystemsController : ControllerBase
{
    [HttpGet]
    public string Get([FromQuery, CommaSeparated] List<string> ids) => string.Join("+", ids);
}

public class MiddlewareTests
{
    /// <summary>
    /// Static, so it counts across every app built here. Only the exceptions test calls /missing,
    /// and it checks the count before its development app runs the endpoint again.
    /// </summary>
    private static int _missingRuns;

    private static async Task<WebApplication> StartAsync(string environment)
    {
        // The environment name decides between the generic production error and the detailed
        // development one.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = environment });
        builder.WebHost.UseTestServer();
        // The convention lets CommaSeparated split list query values. The test assembly is added
        // as an application part so MVC finds the controller.
        builder.Services.AddMvc(config => config.Conventions.Add(new CommaSeparatedQueryStringConvention()))
            .AddApplicationPart(typeof(SystemsController).Assembly);
        builder.Services.Configure<RequestLoggingOptions>(options => { options.LogBody = true; options.Include = []; });
        var app = builder.Build();
        // Added first so it wraps the logging, the forwarded path and the endpoints, and
        // exceptions thrown by any of them reach it.
        app.UseExceptionHandling();
        app.UseRequestLogging();
        app.UseXForwardedPath();
        app.MapGet("/missing", () => { Interlocked.Increment(ref _missingRuns); throw new NotFoundException("System 'db09' was not found."); });
        app.MapGet("/invalid", () => { throw new ValidationException("Start must be before end."); });
        app.MapGet("/base", (HttpRequest request) => request.PathBase.Value);
        app.MapGet("/host", (HttpRequest request) => request.ForwardedHost());
        app.MapControllers();
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task ExceptionsBecomeErrorViewModels()
    {
        await using var app = await StartAsync("Production");
        var client = app.GetTestClient();

        // Through request logging with bodies: the request runs once and its error reaches the client.
        var missing = await client.GetAsync("/missing");
        Assert.Equal(1, _missingRuns);
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        Assert.Equal("application/json", missing.Content.Headers.ContentType!.MediaType);
        var error = JObject.Parse(await missing.Content.ReadAsStringAsync());
        // In production the not-found text is replaced by a generic one, in both the top-level
        // message and the first error entry, with no stack trace.
        Assert.Equal("The requested resource was not found.", (string)error["message"]);
        Assert.Equal("The requested resource was not found.", (string)error["errors"][0]["message"]);
        Assert.Null(error["errors"][0]["stackTrace"]);

        var invalid = await client.GetAsync("/invalid");
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        // A ValidationException maps to 400 with its own generic message.
        Assert.Equal("Invalid request parameters provided.", (string)JObject.Parse(await invalid.Content.ReadAsStringAsync())["message"]);

        // In development the exception's own message and stack trace are shown.
        await using var development = await StartAsync("Development");
        var detail = JObject.Parse(await (await development.GetTestClient().GetAsync("/missing")).Content.ReadAsStringAsync());
        Assert.Equal("System 'db09' was not found.", (string)detail["message"]);
        Assert.NotNull(detail["errors"][0]["stackTrace"]);
    }

    [Fact]
    public async Task ForwardedPathAndCommaSeparatedValues()
    {
        await using var app = await StartAsync("Production");
        var client = app.GetTestClient();
        // Every request from this client carries the forwarded path, which becomes the request's
        // PathBase.
        client.DefaultRequestHeaders.Add("X-Forwarded-Path", "/gateway");

        Assert.Equal("/gateway", await client.GetStringAsync("/base"));
        // Forwarding headers that the client sends itself do not name the host.
        using var forged = new HttpRequestMessage(HttpMethod.Get, "/host") { Headers = { { "X-Original-For", "10.0.0.1" }, { "X-Forwarded-Host", "forged.example" } } };
        // The test server's own host, "localhost", is returned despite the forged headers.
        Assert.Equal("localhost", await (await client.SendAsync(forged)).Content.ReadAsStringAsync());
        Assert.Equal("db01+db02+db03", await client.GetStringAsync("/systems?ids=db01,db02&ids=db03"));
    }

    [Fact]
    public async Task KestrelListensOnTheConfiguredEndpoints()
    {
        // Port 0 gets a free port from the OS; the listener is stopped again so Kestrel can bind
        // that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var builder = WebApplication.CreateBuilder();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["HttpServer:Endpoints:Api:Host"] = "127.0.0.1",
            ["HttpServer:Endpoints:Api:Port"] = port.ToString(),
            ["HttpServer:Endpoints:Api:Scheme"] = "http",
        });
        // A ListenLocalhost delegate is passed as well; the assertions only require the configured
        // endpoint to answer.
        builder.WebHost.ConfigureKestrel(options => options.ConfigureEndpoints(o => o.ListenLocalhost(1)));
        await using var app = builder.Build();
        app.MapGet("/", () => "up");
        await app.StartAsync();

        // The scheme is read back from the HttpServer endpoint settings.
        Assert.Equal("http", builder.Configuration.GetBindingSchema());
        using var client = new HttpClient();
        Assert.Equal("up", await client.GetStringAsync($"http://127.0.0.1:{port}/"));
    }
}
