/*
 * Serves an Order with its own links and an embedded paged collection of Items from an in-memory
 * host using the HAL JSON formatters, and checks the hal+json output. The controller builds the
 * resources and their links; the test requests with a hal+json Accept header and reads the _links
 * and _embedded sections, including the page's total and links and each item's own links.
 */
using System.Net.Http.Headers;
using Hal;
using Hal.Attributes;
using Hal.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundation.Tests;

public class Item : Resource
{
    public string Name { get; set; }
}

public class Order : Resource
{
    public int Id { get; set; }

    /// <summary>
    /// Marked Embedded, the page is expected under _embedded with the key items rather than as a
    /// plain property.
    /// </summary>
    [Embedded]
    public PagedResourceCollection<Item> Items { get; set; }
}

[Route("orders")]
public class OrdersController : ControllerBase
{
    [HttpGet("{id}")]
    public Order Get(int id)
    {
        var items = new[] { new Item { Name = "a" }, new Item { Name = "b" } };
        foreach (var item in items)
            item.Links.Add(new Link($"/items/{item.Name}", "self"));

        // The numeric arguments are passed as they stand; the test checks only that 12 appears as
        // the page total and that the embedded list is keyed items.
        var page = items.ToPagedResourceCollection(12, 2, 2, "items");
        page.Links.Add(new Link("/orders/7/items?page=3", "next"));
        var order = new Order { Id = id, Items = page };
        order.Links.Add(new Link($"/orders/{id}", "self"));
        // The literal {id} placeholder makes this a template link, which the test expects to be
        // flagged templated.
        order.Links.Add(new Link("/orders/{id}", "find"));
        return order;
    }
}

public class HalTests
{
    [Fact]
    public async Task ResourceWithLinksAndEmbeddedPageIsHalJson()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddControllers().AddNewtonsoftJson().AddHalJsonFormatters()
            .AddApplicationPart(typeof(OrdersController).Assembly);
        await using var app = builder.Build();
        app.MapControllers();
        await app.StartAsync();

        var client = app.GetTestClient();
        // Asking for application/hal+json selects the HAL formatter, and the response content type
        // is asserted before the body is parsed.
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/hal+json"));
        var response = await client.GetAsync("/orders/7");

        Assert.Equal("application/hal+json", response.Content.Headers.ContentType!.MediaType);
        var json = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal(7, (int)json["id"]);
        Assert.Equal("/orders/7", (string)json["_links"]["self"]["href"]);
        Assert.True((bool)json["_links"]["find"]["templated"]);
        var page = json["_embedded"]["items"];
        Assert.Equal(12, (long)page["total"]);
        Assert.Equal("/orders/7/items?page=3", (string)page["_links"]["next"]["href"]);
        Assert.Equal(["a", "b"], page["_embedded"]["items"].Select(x => (string)x["name"]));
        Assert.Equal("/items/b", (string)page["_embedded"]["items"][1]["_links"]["self"]["href"]);
    }
}
