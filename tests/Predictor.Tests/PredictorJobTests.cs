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
    public async Task DefaultTimePeriodsOfSystemsAndGroups()
    {
        await host.RunAsync<Shared.Jobs.GetSystemsJob>();
        using var scope = host.Services.CreateScope();
        var db01 = Get<EntityFramework.PredictorContext>(scope).Systems.Single(x => x.Name == "db01").Id;
        var systems = Get<Services.ISystemService>(scope);
        var week = new Shared.Services.Constraints.DefinedInterval { Name = "Last 7 Days" };

        var period = await systems.GetDefaultTimePeriodForSystemAsync(db01, week, null);
        Assert.Equal(TimeSpan.FromDays(1), period.EndTime - period.StartTime);
        Assert.NotNull(await systems.GetDefaultTimePeriodForGroupAsync("Production", week));
        await Assert.ThrowsAnyAsync<Exception>(() => systems.GetDefaultTimePeriodForGroupAsync("Staging", week));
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

    [Fact]
    public async Task ResultsAreReadBackByJob()
    {
        await host.RunAsync<Shared.Jobs.GetSystemsJob>();
        using var scope = host.Services.CreateScope();
        var context = Get<EntityFramework.PredictorContext>(scope);
        var db01 = context.Systems.Single(x => x.Name == "db01").Id;
        var plans = Get<IPlanService>(scope);
        var plan = new Models.Plan.PredictionPlan { Name = "Solved " + Guid.NewGuid().ToString("N"), Steps = new Models.Plan.PlanStep { Type = Models.Plan.StepType.Year, Count = 2 } };
        (await plans.CreatePlanAsync(plan)).ThrowOnFailure();
        var jobId = Random.Shared.Next(1000, int.MaxValue);
        // A result as the solver's answer is stored: two steps of one system.
        context.Predictions.Add(new EntityFramework.Entities.Prediction
        {
            PlanId = (await plans.GetAllPlansAsync()).Single(x => x.Name == plan.Name).Id, JobId = jobId,
            Result = new EntityFramework.Entities.PredictionResult
            {
                Status = "Success", TotalSteps = 2,
                Systems = [new EntityFramework.Entities.Results.SystemResult
                {
                    SystemId = db01,
                    CpuResults = [new() { Steps = [new() { StepNumber = 1, Workloads = [new() { Name = "Orders", Busy = 40 }] }, new() { StepNumber = 2, Workloads = [new() { Name = "Orders", Busy = 55 }] }] }],
                    IoResults = [new() { Name = "sda", Busy = 30, Steps = [new() { StepNumber = 1, Busy = 30 }, new() { StepNumber = 2, Busy = 36 }] }],
                    WorkloadResults = [new()
                    {
                        Name = "Orders",
                        Steps = [new() { StepNumber = 1, RiskScore = 0.2m, Breakdowns = [new EntityFramework.Entities.Results.Workload.CpuBreakdown { Service = 1, Delay = 0.5m }] },
                                 new() { StepNumber = 2, RiskScore = 0.7m }],
                    }],
                }],
            },
        });
        await context.SaveChangesAsync();

        var predictions = Get<IPredictionService>(scope);
        var cpu = await predictions.FindCpuAsync(jobId, db01);
        Assert.Equal((2, 55m), (cpu.TotalSteps, cpu.Steps.Single(x => x.StepNumber == 2).Workloads.Single().Busy));
        var io = Assert.Single(await predictions.GetAllIoAsync(jobId, db01));
        Assert.Equal(("sda", 2, 36m), (io.Name, io.TotalSteps, io.Busy));
        var workload = Assert.Single(await predictions.GetAllWorkloadsAsync(jobId, db01));
        Assert.Equal((2, 1), (workload.TotalProjections, workload.Projections.Single(x => x.StepNumber == 1).Breakdowns.Count));
        Assert.Equal([0.2m, 0.7m], (await predictions.GetRiskForAllWorkloadsAsync(jobId, db01)).Single().Projections.OrderBy(x => x.StepNumber).Select(x => x.RiskScore!.Value));

        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => predictions.FindIoByNameAsync(jobId, "no-such-system", "sda"));
        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => predictions.FindWorkloadAsync(jobId + 1, db01, "Orders"));
    }
}
