/*
 * Exercises the predictor end to end against a shared PredictorHost: each test opens a DI scope,
 * resolves services through Get, and runs background jobs through host.RunAsync, optionally
 * supplying the job's ExecuteAsync arguments or a cancelled run. Tests share the host's store, so
 * plan names carry a fresh GUID and lookups go by name or id rather than by counts. Tests that
 * need systems first run GetSystemsJob and read db01's id from the context, and import the
 * hardware catalogue when hardware matters. SolvablePlanAsync chains those steps into a stored
 * plan that the solve, cancel, delete and growth tests start from.
 */
using Core.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Predictor.Jobs;
using Predictor.Services;
using Xunit;

namespace Predictor.Tests;

/// <summary>
/// Tests in the "Predictor" collection do not run in parallel with each other, and the host passed
/// in is shared by every test here, so data one test writes can be seen by the next.
/// </summary>
[Collection("Predictor")]
public class PredictorJobTests(PredictorHost host)
{
    /// <summary>
    /// GetRequiredService throws if T is not registered, so a missing registration fails the test
    /// at this call rather than with a null later; what it returns lives until the scope is
    /// disposed.
    /// </summary>
    private T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

    [Fact]
    public async Task HardwareIsImportedFromTheCatalogue()
    {
        // Imports the catalogue through the host; the check below then expects a second run of the
        // import job to be refused.
        await host.ImportHardwareAsync();

        using var scope = host.Services.CreateScope();
        var hardware = Get<IHardwareDefinitionService>(scope);
        // The catalogue must hold a CPU definition by this name and at least one disk definition.
        Assert.Contains("Generic EPYC 3.0", (await hardware.GetAllCpuDefinitionsAsync()).Select(x => x.Name));
        Assert.NotEmpty(await hardware.GetAllDiskDefinitionsAsync());

        // The same revision again is not newer than the one stored: refused.
        await Assert.ThrowsAnyAsync<Exception>(() => host.RunAsync<ImportHardwareDefinitionsJob>());
    }

    [Fact]
    public async Task PlansDemandsAndCalibrationAreStoredAndReadBack()
    {
        // One scope serves plans, demands and calibration, so all three services share its scoped
        // instances.
        using var scope = host.Services.CreateScope();
        var plans = Get<IPlanService>(scope);
        // The GUID suffix keeps the name unique in the shared store, so the by-name lookups below
        // find exactly this plan.
        var plan = new Models.Plan.PredictionPlan
        {
            Name = "Growth " + Guid.NewGuid().ToString("N"), Description = "Next year",
            Steps = new Models.Plan.PlanStep { Type = Models.Plan.StepType.Quarter, Count = 4, StartQuarter = 1, StartYear = 2027 },
        };
        (await plans.CreatePlanAsync(plan)).ThrowOnFailure();
        // Assert.Single with a predicate passes only if exactly one stored plan has this name, and
        // returns that copy with the Id the store gave it.
        var stored = Assert.Single(await plans.GetAllPlansAsync(), x => x.Name == plan.Name);
        Assert.Equal((Models.Plan.StepType.Quarter, 4), (stored.Steps.Type, stored.Steps.Count));
        // Edits the read-back copy, which carries the Id the update and the later lookups need.
        stored.Description = "Next two years";
        (await plans.UpdatePlanAsync(stored)).ThrowOnFailure();
        Assert.Equal("Next two years", (await plans.FindPlanByIdAsync(stored.Id)).Description);
        (await plans.DeletePlanByIdAsync(stored.Id)).ThrowOnFailure();
        // After deletion no listed plan may carry that Id.
        Assert.DoesNotContain(await plans.GetAllPlansAsync(), x => x.Id == stored.Id);

        var demands = Get<IDemandCalendarService>(scope);
        var demand = new Models.Calendar.Demand { Name = "Black Friday", Service = "Web", GrowthRate = 0.2m, StartMonth = 11, StartYear = 2027, EndMonth = 12, EndYear = 2027 };
        (await demands.CreateDemandAsync(demand)).ThrowOnFailure();
        // Assert.Single also requires that only one stored demand is named Black Friday; its rate
        // must come back equal to 0.2.
        Assert.Equal(0.2m, Assert.Single(await demands.GetAllDemandsAsync(), x => x.Name == "Black Friday").GrowthRate);

        var configuration = Get<IConfigurationService>(scope);
        var calibration = await configuration.GetCalibrationSettingsAsync();
        // Changes one setting on the read copy and saves it; the setting stays changed in the
        // shared host after this test.
        calibration.MaxNumberOfIterations = 25;
        (await configuration.SaveCalibrationSettingsAsync(calibration)).ThrowOnFailure();
        Assert.Equal(25, (await configuration.GetCalibrationSettingsAsync()).MaxNumberOfIterations);
    }

    [Fact]
    public async Task DefaultTimePeriodsOfSystemsAndGroups()
    {
        // Loads the systems into the store, after which db01's Id is read straight from the
        // context by name.
        await host.RunAsync<Shared.Jobs.GetSystemsJob>();
        using var scope = host.Services.CreateScope();
        var db01 = Get<EntityFramework.PredictorContext>(scope).Systems.Single(x => x.Name == "db01").Id;
        var systems = Get<Services.ISystemService>(scope);
        // Only the interval's name is set.
        var week = new Shared.Services.Constraints.DefinedInterval { Name = "Last 7 Days" };

        // The third argument is passed as null; for db01 the default period is expected to span
        // one day, EndTime minus StartTime.
        var period = await systems.GetDefaultTimePeriodForSystemAsync(db01, week, null);
        Assert.Equal(TimeSpan.FromDays(1), period.EndTime - period.StartTime);
        Assert.NotNull(await systems.GetDefaultTimePeriodForGroupAsync("Production", week));
        // A group named Staging yields no period and the call throws instead.
        await Assert.ThrowsAnyAsync<Exception>(() => systems.GetDefaultTimePeriodForGroupAsync("Staging", week));
    }

    [Fact]
    public async Task ModelInputCacheIsCleared()
    {
        // After the job, the context of a scope opened afterwards must see no model inputs at all.
        await host.RunAsync<ClearSystemModelInputCacheJob>();
        using var scope = host.Services.CreateScope();
        Assert.Empty(Get<EntityFramework.PredictorContext>(scope).SystemModelInputs);
    }

    [Fact]
    public async Task HardwareIsAssignedToSystemProfiles()
    {
        // Both the catalogue and the systems must be present before definitions can be matched to
        // db01.
        await host.ImportHardwareAsync();
        await host.RunAsync<Shared.Jobs.GetSystemsJob>();
        using var scope = host.Services.CreateScope();
        var db01 = Get<EntityFramework.PredictorContext>(scope).Systems.Single(x => x.Name == "db01").Id;
        // The job gets one known id and one that names no system; it is awaited with no assertion,
        // so the unknown id must not make the job fail.
        await host.RunAsync<AutoAssignHardwareDefinitionsJob>((job, context) => job.ExecuteAsync([db01, "no-such-system"], context));

        // IsType fails unless the profile is exactly a PhysicalSystemProfile, and casts it for the
        // checks below.
        var profile = Assert.IsType<Models.Profile.PhysicalSystemProfile>(await Get<ISystemProfileService>(scope).FindBySystemIdAsync(db01));
        Assert.Equal("Generic Xeon 2.4", profile.Cpu.Definition?.Name);
        // Exactly one controller is expected, matched to this catalogue entry.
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
        // The plan's only system has no StartTime or EndTime, which validation is expected to
        // reject.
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
        // The exception's validation results must name StartTime among their members.
        Assert.Contains(refused.Results, x => x.MemberNames.Contains("StartTime"));

        // Reads the plan back and gives its system a measured window; the two values differ by
        // 604,800,000, which is seven days in milliseconds.
        var stored = await plans.FindPlanByIdAsync(id);
        (stored.Systems[0].StartTime, stored.Systems[0].EndTime) = (1767225600000, 1767830400000);
        (await plans.UpdatePlanAsync(stored)).ThrowOnFailure();
        // With the window set and saved, validation succeeds.
        Assert.True((await plans.ValidateAsync(id)).Succeeded);
        // An id that names no plan throws NotFoundException rather than answering a failed result.
        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => plans.ValidateAsync(-1));
    }

    /// <summary>
    /// A plan of db01 over two yearly steps that grow its load by half each step, stored, with the
    /// hardware assigned to db01's profile.
    /// </summary>
    private async Task<(string Db01, Models.Plan.PredictionPlan Plan)> SolvablePlanAsync(IServiceScope scope)
    {
        // Runs on every call, so a test that builds two plans imports the catalogue and loads the
        // systems twice.
        await host.ImportHardwareAsync();
        await host.RunAsync<Shared.Jobs.GetSystemsJob>();
        var db01 = Get<EntityFramework.PredictorContext>(scope).Systems.Single(x => x.Name == "db01").Id;
        // Assigns hardware to db01 only, so its profile carries definitions for the solve.
        await host.RunAsync<AutoAssignHardwareDefinitionsJob>((job, context) => job.ExecuteAsync([db01], context));
        var plans = Get<IPlanService>(scope);
        var plan = new Models.Plan.PredictionPlan
        {
            Name = "Solve " + Guid.NewGuid().ToString("N"),
            Steps = new Models.Plan.PlanStep { Type = Models.Plan.StepType.Year, Count = 2, StartYear = 2027 },
            Systems = [new Models.Plan.PlanSystem { Id = db01, Name = "db01", Platform = "linux", Type = "Physical", StartTime = 1767225600000, EndTime = 1767830400000,
                WorkloadSet = "Business", VirtualSystems = [], Workloads = [] }],
            Events = [new Models.Plan.Events.GrowthOverTimeEvent
            {
                // Step 1 starts the event and StepEnd 2 ends it, and the Order list holds one
                // entry for each of the two steps; Growth 50 with PerStepCompound is what the
                // solve test sees as ×1.5 per step.
                Step = 1, Order = [new Models.Plan.Events.PlanEventOrder { Step = 1, Order = 0 }, new Models.Plan.Events.PlanEventOrder { Step = 2, Order = 0 }],
                Id = (int)Models.PlanEventType.GrowthOverTimeEvent, Name = "growth", Type = "GrowthOverTimeEvent", Growth = 50, GrowthType = "PerStepCompound", StepEnd = 2,
                Systems = [new Models.Plan.PlanEventSystem { Id = db01, Name = "db01" }],
            }],
        };
        (await plans.CreatePlanAsync(plan)).ThrowOnFailure();
        // Answers the stored copy, found by its unique name, with the Id the store gave it.
        return (db01, (await plans.GetAllPlansAsync()).Single(x => x.Name == plan.Name));
    }

    [Fact]
    public async Task PlanIsSolvedAndItsResultReadBack()
    {
        using var scope = host.Services.CreateScope();
        var (db01, plan) = await SolvablePlanAsync(scope);

        var predictions = Get<IPredictionService>(scope);
        // SolveAsync answers a job id; the prediction tied to that job is looked up and then
        // solved by running the job directly on that prediction's id, with null as the second
        // argument.
        var jobId = (await predictions.SolveAsync(plan)).Value;
        var predictionId = (await predictions.GetByJobIdAsync(jobId)).Id;
        await host.RunAsync<SolvePredictionModelJob>((job, context) => job.ExecuteAsync(predictionId, null, context));

        // The model input was asked of the engine and kept for the next solve.
        Assert.True(Get<EntityFramework.PredictorContext>(scope).SystemModelInputs.Any(x => x.Key.SystemId == db01));
        // Only db01, the one system in the plan, is listed for the job.
        Assert.Equal(["db01"], (await Get<Services.ISystemService>(scope).GetAllForJobAsync(jobId)).Select(x => x.Name));
        var cpu = await predictions.FindCpuAsync(jobId, db01);
        // Three steps are reported for a plan of two yearly steps.
        Assert.Equal(3, cpu.TotalSteps);
        // The CPU busy sums grow by half each step: 48 × 1.5 = 72 and 72 × 1.5 = 108, the plan's
        // 50 % compounded.
        Assert.Equal([48m, 72m, 108m], cpu.Steps.OrderBy(x => x.StepNumber).Select(x => x.Workloads.Sum(w => w.Busy)));
        var orders = (await predictions.GetRiskForAllWorkloadsAsync(jobId, db01)).Single(x => x.Name == "Orders");
        // The Orders risk scores keep the same 1.5 ratio, 0.48 to 0.72 to 1.08, passing 1 at the
        // last step.
        Assert.Equal([0.48m, 0.72m, 1.08m], orders.Projections.OrderBy(x => x.StepNumber).Select(x => x.RiskScore!.Value));
        // Disk sda follows the same growth: 22 × 1.5 = 33 and 33 × 1.5 = 49.5.
        Assert.Equal([22m, 33m, 49.5m], (await predictions.FindIoByNameAsync(jobId, db01, "sda")).Steps.OrderBy(x => x.StepNumber).Select(x => x.Busy));
        var workload = (await predictions.GetAllWorkloadsAsync(jobId, db01)).Single(x => x.Name == "Orders");
        // Orders has one projection per step, and its first projection holds a single breakdown.
        Assert.Equal((3, 1), (workload.TotalProjections, workload.Projections[0].Breakdowns.Count));
        // 2.25 is 1.5 × 1.5, two steps of 50 % compound growth.
        Assert.Equal(2.25m, (await predictions.FindWorkloadStepAsync(jobId, db01, "Orders", 2)).Throughput);
        Assert.Equal(2, (await predictions.GetAllGroupsAsync(jobId, db01)).Count);
        // The CPU passes its capacity at step 2: each workload is advised so, and a note says it.
        var advised = Assert.Single(await predictions.FindAdviceByJobIdAsync(jobId));
        // The one advised entry is db01's, matched by its system id.
        Assert.Equal(db01, advised.Id);
        Assert.All(advised.WorkloadResults, x => Assert.Equal((Models.Results.Workload.Advice.AdviceCode.CapacityExceeded, 2), (x.Advice.Code, x.Advice.ProblemStep)));
        Assert.Contains("CPU on db01 is exceeded at step 2", Assert.Single(await predictions.FindNotesByJobIdAsync(jobId)).Message);

        // An unknown system throws NotFoundException rather than answering null.
        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => predictions.FindIoByNameAsync(jobId, "no-such-system", "sda"));
        // jobId + 1000 is taken to name no job, and the lookup throws.
        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => predictions.FindWorkloadAsync(jobId + 1000, db01, "Orders"));
    }

    [Fact]
    public async Task CancelledSolveRemovesItsPrediction()
    {
        using var scope = host.Services.CreateScope();
        var (_, plan) = await SolvablePlanAsync(scope);
        var predictions = Get<IPredictionService>(scope);
        var jobId = (await predictions.SolveAsync(plan)).Value;
        var predictionId = (await predictions.GetByJobIdAsync(jobId)).Id;

        // With cancelled set, the run must end in OperationCanceledException or a type derived
        // from it, such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            host.RunAsync<SolvePredictionModelJob>((job, context) => job.ExecuteAsync(predictionId, null, context), cancelled: true));
        // A new scope reads the result, so no scoped service from the first scope answers the
        // lookup.
        using var after = host.Services.CreateScope();
        // The cancelled solve leaves no prediction behind under that id.
        Assert.Null(await Get<IPredictionService>(after).FindByIdAsync(predictionId));
    }

    [Fact]
    public async Task DeletingAFinishedJobDeletesItsOwnPrediction()
    {
        using var scope = host.Services.CreateScope();
        var predictions = Get<IPredictionService>(scope);
        // One plan's solve still waiting, with no result, and another plan's solved.
        var waiting = (await predictions.SolveAsync((await SolvablePlanAsync(scope)).Plan)).Value;
        var solved = (await predictions.SolveAsync((await SolvablePlanAsync(scope)).Plan)).Value;
        var solvedPrediction = (await predictions.GetByJobIdAsync(solved)).Id;
        await host.RunAsync<SolvePredictionModelJob>((job, context) => job.ExecuteAsync(solvedPrediction, null, context));

        (await Get<IJobManagementService>(scope).DeleteByIdAsync(solved)).ThrowOnFailure();
        // Deleting the solved job removed its prediction, while the waiting job's prediction is
        // still found.
        Assert.Null(await predictions.FindByIdAsync(solvedPrediction));
        Assert.NotNull(await predictions.GetByJobIdAsync(waiting));
    }

    [Fact]
    public async Task GrowthIsConvertedToTheStepSize()
    {
        using var scope = host.Services.CreateScope();
        var (db01, plan) = await SolvablePlanAsync(scope);
        // The plan is changed in memory only and handed straight to BuildModelAsync; nothing here
        // saves it.
        plan.Steps = new Models.Plan.PlanStep { Type = Models.Plan.StepType.Quarter, Count = 2, StartQuarter = 1, StartYear = 2027 };
        // The cast relies on the one event SolvablePlanAsync added being a GrowthOverTimeEvent.
        var growth = (Models.Plan.Events.GrowthOverTimeEvent)plan.Events[0];
        (growth.Growth, growth.GrowthType) = (21.55m, "Annualized");

        var model = await Get<ISolveModelService>(scope).BuildModelAsync(plan);
        // A yearly 21.55 % becomes a quarterly r with (1 + r)⁴ = 1.2155; 1.05⁴ = 1.21550625, hence
        // 5 after rounding to two places.
        var events = model.Steps.SelectMany(x => x.Events).OfType<Models.Events.GrowthEvent>().ToList();
        // 21.55 % a year is 5 % a quarter, each step growing on the one before.
        Assert.All(events, x => Assert.Equal(5m, Math.Round(x.GrowthRate, 2)));
        // BaseGrowthOnStep is 0 for the first step and 1 for the second, so the second quarter
        // grows on the first.
        Assert.Equal([0, 1], events.Select(x => x.BaseGrowthOnStep));

        // With PerStepSimple the rate passes through unconverted and no step builds on another.
        growth.GrowthType = "PerStepSimple";
        Assert.All((await Get<ISolveModelService>(scope).BuildModelAsync(plan)).Steps.SelectMany(x => x.Events).OfType<Models.Events.GrowthEvent>(),
            x => Assert.Equal((21.55m, 0), (x.GrowthRate, x.BaseGrowthOnStep)));

        // An event on a system that is not in the plan makes the model invalid.
        growth.Systems = [new Models.Plan.PlanEventSystem { Id = "missing", Name = "missing" }];
        // The event now names a system id absent from the plan, and building the model throws.
        await Assert.ThrowsAsync<Models.Validation.InvalidModelException>(() => Get<ISolveModelService>(scope).BuildModelAsync(plan));
    }
}
