/*
 * Checks that the AutoMapper configuration the API registers maps a list of event view models to
 * plan events of the matching concrete type, and back again. Each event keeps its own fields
 * through the round trip.
 */
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Predictor.Api.Configuration.DependencyInjection;
using Predictor.Api.ViewModels.Plan.Events;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;
using Xunit;

namespace PredictorApi.Tests;

public class PlanEventMappingTests
{
    private static IMapper CreateMapper()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        // The mapper comes from the API's own registration, so the test exercises the real mapping
        // profiles.
        services.AddControllers().ConfigurePredictorApi();
        return services.BuildServiceProvider().GetRequiredService<IMapper>();
    }

    [Fact]
    public void EventViewModelsBecomePlanEventsOfTheirKindAndBack()
    {
        var mapper = CreateMapper();
        var sent = new List<IPlanEventViewModel>
        {
            new GrowthOverTimeEventViewModel { Name = "grow", Step = 1, Growth = 12.5m, GrowthType = "PerStepCompound" },
            new RemoveSystemEventViewModel { Name = "remove", Step = 2, Systems = new List<string> { "sys-1" } },
        };

        // The target list is typed by interface, so each element is mapped according to its
        // runtime type.
        var events = mapper.Map<List<IPlanEvent>>(sent);

        var growth = Assert.IsType<GrowthOverTimeEvent>(events[0]);
        Assert.Equal(12.5m, growth.Growth);
        Assert.Equal("sys-1", Assert.Single(Assert.IsType<RemoveSystemEvent>(events[1]).Systems));

        var back = mapper.Map<List<IPlanEventViewModel>>(events);
        Assert.Equal("grow", Assert.IsType<GrowthOverTimeEventViewModel>(back[0]).Name);
        Assert.IsType<RemoveSystemEventViewModel>(back[1]);
    }
}
