using Core.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Predictor.Jobs;
using Predictor.Services;
using Xunit;

namespace Predictor.Tests;

[Collection("Predictor")]
public class PredictorJobTests(PredictorHost host)
{
    private T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

    [Fact]
    public async Task HardwareIsImportedFromTheCatalogue()
    {
        await host.ImportHardwareAsync();

        using var scope = host.Services.CreateScope();
        var hardware = Get<IHardwareDefinitionService>(scope);
        Assert.Contains("Generic EPYC 3.0", (await hardware.GetAllCpuDefinitionsAsync()).Select(x => x.Name));
        Assert.NotEmpty(await hardware.GetAllDiskDefinitionsAsync());

        // The same revision again is not newer than the one stored: refused.
        await Assert.ThrowsAnyAsync<Exception>(() => host.RunAsync<ImportHardwareDefinitionsJob>());
    }

    [Fact]
    public async Task PlansDemandsAndCalibrationAreStoredAndReadBack()
    {
        using var scope = host.Services.CreateScope();
        var plans = Get<IPlanService>(scope);
        var plan = new Models.Plan.PredictionPlan
        {
            Name = "Growth " + Guid.NewGuid().ToString("N"), Description = "Next year",
            Steps = new Models.Plan.PlanStep { Type = Models.Plan.StepType.Quarter, Count = 4, StartQuarter = 1, StartYear = 2027 },
        };
        (await plans.CreatePlanAsync(plan)).ThrowOnFailure();
        var stored = Assert.Single(await plans.GetAllPlansAsync(), x => x.Name == plan.Name);
        Assert.Equal((Models.Plan.StepType.Quarter, 4), (stored.Steps.Type, stored.Steps.Count));
        stored.Description = "Next two years";
        (await plans.UpdatePlanAsync(stored)).ThrowOnFailure();
        Assert.Equal("Next two years", (await plans.FindPlanByIdAsync(stored.Id)).Description);
        (await plans.DeletePlanByIdAsync(stored.Id)).ThrowOnFailure();
        Assert.DoesNotContain(await plans.GetAllPlansAsync(), x => x.Id == stored.Id);

        var demands = Get<IDemandCalendarService>(scope);
        var demand = new Models.Calendar.Demand { Name = "Black Friday", Service = "Web", GrowthRate = 0.2m, StartMonth = 11, StartYear = 2027, EndMonth = 12, EndYear = 2027 };
        (await demands.CreateDemandAsync(demand)).ThrowOnFailure();
        Assert.Equal(0.2m, Assert.Single(await demands.GetAllDemandsAsync(), x => x.Name == "Black Friday").GrowthRate);

        var configuration = Get<IConfigurationService>(scope);
        var calibration = await configuration.GetCalibrationSettingsAsync();
        calibration.MaxNumberOfIterations = 25;
        (await configuration.SaveCalibrationSettingsAsync(calibration)).ThrowOnFailure();
        Assert.Equal(25, (await configuration.GetCalibrationSettingsAsync()).MaxNumberOfIterations);
    }

    [Fact]
    public async Task ModelInputCacheIsCleared()
    {
        await host.RunAsync<ClearSystemModelInputCacheJob>();
    }

    [Fact]
    public async Task HardwareIsAssignedToSystemProfiles()
    {
        await host.ImportHardwareAsync();
        await host.RunAsync<Shared.Jobs.GetSystemsJob>();
        using var scope = host.Services.CreateScope();
        var db01 = Get<EntityFramework.PredictorContext>(scope).Systems.Single(x => x.Name == "db01").Id;
        await host.RunAsync<AutoAssignHardwareDefinitionsJob>((job, context) => job.ExecuteAsync([db01, "no-such-system"], context));

        var profile = Assert.IsType<Models.Profile.PhysicalSystemProfile>(await Get<ISystemProfileService>(scope).FindBySystemIdAsync(db01));
        Assert.Equal("Generic Xeon 2.4", profile.Cpu.Definition?.Name);
        Assert.Equal("Generic SAS 12G", Assert.Single(profile.Controllers).Definition?.Name);
        // A disk that no catalogue entry matches is left for the user to assign.
        Assert.Equal([("sda", "Generic 10K SAS"), ("sdb", null)], profile.Disks.OrderBy(x => x.Name).Select(x => (x.Name, x.Definition?.Name)));
    }

    [Fact]
    public async Task PlanModelIsValidated()
    {
        await host.RunAsync<Shared.Jobs.GetSystemsJob>();
        using var scope = host.Services.CreateScope();
        var db01 = Get<EntityFramework.PredictorContext>(scope).Systems.Single(x => x.Name == "db01").Id;
        var plans = Get<IPlanService>(scope);
        var plan = new Models.Plan.PredictionPlan
        {
            Name = "Validated " + Guid.NewGuid().ToString("N"),
            Steps = new Models.Plan.PlanStep { Type = Models.Plan.StepType.Month, Count = 3, StartMonth = 1, StartYear = 2027 },
            Systems = [new Models.Plan.PlanSystem { Id = db01, Name = "db01", Platform = "linux", Type = "Physical", VirtualSystems = [], Workloads = [] }],
        };
        (await plans.CreatePlanAsync(plan)).ThrowOnFailure();
        var id = (await plans.GetAllPlansAsync()).Single(x => x.Name == plan.Name).Id;
        // A system without its measured period cannot be modelled.
        var refused = Assert.IsType<Models.Validation.InvalidModelException>(Assert.Single((await plans.ValidateAsync(id)).Errors));
        Assert.Contains(refused.Results, x => x.MemberNames.Contains("StartTime"));

        var stored = await plans.FindPlanByIdAsync(id);
        (stored.Systems[0].StartTime, stored.Systems[0].EndTime) = (1767225600000, 1767830400000);
        (await plans.UpdatePlanAsync(stored)).ThrowOnFailure();
        Assert.True((await plans.ValidateAsync(id)).Succeeded);
        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => plans.ValidateAsync(-1));
    }
}
