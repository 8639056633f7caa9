using AutoMapper;
using Core;
using Core.Exceptions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Configuration;
using Predictor.Models;
using Predictor.Models.Plan;
using Shared;
using Shared.Extensions;
using Shared.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Predictor.Services
{
    /// <summary>
    /// Defines methods to create <see cref="PredictionPlan"/> instances from demand calendar <see cref="DemandPlan"/> data.
    /// </summary>
    public class DemandPlanService : IDemandPlanService
    {
        /// <summary>
        /// Defines a type used to convert one type to another.
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        /// Defines the service type used to gather source systems.
        /// </summary>
        private readonly ISystemService _systemService;

        /// <summary>
        /// Defines the service type used to interface with <see cref="PredictionPlan"/> instances.
        /// </summary>
        private readonly IPlanService _planService;

        /// <summary>
        /// Defines the service type used to gather metrics.
        /// </summary>
        private readonly IMetricService _metricService;

        /// <summary>
        /// The configuration options available for the predictor service.
        /// </summary>
        private readonly PredictorOptions _options;

        /// <summary>
        /// Defines the type used to log messages.
        /// </summary>
        private readonly ILogger<DemandPlanService> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DemandPlanService"/> type.
        /// </summary>
        /// <param name="mapper">
        ///     Defines the service type used to perform object to object mappings. Cannot be null.
        /// </param>
        /// <param name="systemService">
        ///     Defines the service type used to gather source systems. Cannot be null.
        /// </param>
        /// <param name="planService">
        ///     Defines the service type used to interface with <see cref="PredictionPlan"/> instances. Cannot be null.
        /// </param>
        /// <param name="metricService">
        ///     Defines the service type used to gather metrics for systems. Cannot be null.
        /// </param>
        /// <param name="optionsSnapshot">
        ///     Defines the options used for configuring the predictor service. Cannot be null.
        /// </param>
        /// <param name="loggerFactory">
        ///     Defines the type used to create <see cref="ILogger"/> instances. Cannot be null.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Argument '<paramref name="mapper"/>' is null.
        ///     Argument '<paramref name="systemService"/>' is null.
        ///     Argument '<paramref name="planService"/>' is null.
        ///     Argument '<paramref name="metricService"/>' is null.
        ///     Argument '<paramref name="optionsSnapshot"/>' is null.
        ///     Argument '<paramref name="loggerFactory"/>' is null.
        /// </exception>
        public DemandPlanService(
            IMapper mapper,
            ISystemService systemService,
            IPlanService planService,
            IMetricService metricService,
            IOptionsSnapshot<PredictorOptions> optionsSnapshot,
            ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null) { throw new ArgumentNullException(nameof(loggerFactory)); }

            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _planService = planService ?? throw new ArgumentNullException(nameof(planService));
            _metricService = metricService ?? throw new ArgumentNullException(nameof(metricService));

            // The options value is read once here. IOptionsSnapshot gives per-scope values, so
            // changes made during this instance's lifetime are not seen.
            _options = optionsSnapshot?.Value ?? throw new ArgumentNullException(nameof(optionsSnapshot));
            _logger = loggerFactory.CreateLogger<DemandPlanService>();
        }

        /// <summary>
        /// Creates a <see cref="PredictionPlan"/> instance from the provided demand plan asynchronously.
        /// </summary>
        /// <param name="plan">
        ///     Defines the <see cref="DemandPlan"/> to base the prediction plan off of. Cannot be null.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">
        ///     Argument '<paramref name="plan"/>' is null.
        /// </exception>
        public async Task<Result<PredictionPlan>> CreatePlanFromDemandsAsync(DemandPlan plan)
        {
            if (plan == null)
            {
                throw new ArgumentNullException(nameof(plan));
            }

            // An empty Group throws ArgumentNullException with "Group" as its parameter name, even
            // though the plan itself is not null.
            if (string.IsNullOrEmpty(plan.Group))
            {
                var errorMessage = "The group name is not set in the demand plan.";
                _logger.LogError(errorMessage);
                throw new ArgumentNullException($"{nameof(DemandPlan.Group)}");
            }

            // A missing name falls back to the group, so group "Web" gives "Web Plan".
            var name = string.IsNullOrEmpty(plan.Name) ? $"{plan.Group} Plan" : plan.Name;

            _logger.LogTrace($"Creating prediction plan by demand '{name}'.");

            var predictionPlan = new PredictionPlan()
            {
                Name = name,
                Description = $"Automatically created plan for the group '{plan.Group}' using information from the demand calendar.",
                Modified = new Core.Models.Audit
                {
                    By = plan.ModifiedBy,
                    Date = DateTimeOffset.UtcNow
                }
            };
            // Created and Modified share the same Audit instance, so a later change to the fields
            // of one shows in both.
            predictionPlan.Created = predictionPlan.Modified;

            // Any NotFoundException from the group, time period or metric lookups escapes here,
            // before CreatePlanAsync, so nothing is stored.
            await AddSystemsFromGroupAsync(predictionPlan, plan.Group);
            predictionPlan.Steps = _mapper.Map<PlanStep>(plan.Steps);
            predictionPlan.Events = _mapper.Map<IList<IPlanEvent>>(plan.Events);

            var createdResult = await _planService.CreatePlanAsync(predictionPlan);
            if (createdResult.Succeeded)
            {
                return Result<PredictionPlan>.Success(predictionPlan);
            }

            var message = "Failed to create prediction plan.";

            _logger.LogError(message);
            // A failed store result ends in an exception, so callers only ever receive a
            // successful Result.
            throw new Exception(message);
        }

        /// <summary>
        /// Adds systems to a prediction plan from a group name asynchronously.
        /// </summary>
        /// <param name="destination">
        ///     Defines the <see cref="PredictionPlan"/> to add the systems to.
        /// </param>
        /// <param name="groupName">
        ///     Defines the name of the group to gather systems from.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <exception cref="NotFoundException">
        ///     The system group was not found.
        /// </exception>
        private async Task AddSystemsFromGroupAsync(PredictionPlan destination, string groupName)
        {
            var systemGroup = await _systemService.FindGroupAsync("Capacity Plans", groupName);
            if (systemGroup == null)
            {
                var errorMessage = $"System group '{groupName}' was not found.";
                _logger.LogError(errorMessage);
                throw new NotFoundException(errorMessage);
            }

            // Setup the time interval.
            var now = DateTimeOffset.UtcNow;
            // This truncates to the top of the current UTC hour, so repeated runs within one hour
            // use the same window. DemandPlanDefaultGroupInterval is in minutes: at 14:37 UTC with
            // 1440, the window runs from 14:00 yesterday to 14:00 today.
            var nowExcludingMinutes = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, 0, 0, new TimeSpan());
            var startTime = nowExcludingMinutes.Subtract(TimeSpan.FromMinutes(_options.DemandPlanDefaultGroupInterval));
            var interval = new TimeInterval { StartTime = startTime, EndTime = nowExcludingMinutes };

            // Find the workload.
            var defaultTimePeriod = await _systemService.GetDefaultTimePeriodForGroupAsync(groupName, interval);
            if (defaultTimePeriod == null)
            {
                var errorMessage = $"Default time period could not be found for group '{groupName}'.";
                _logger.LogError(errorMessage);
                throw new NotFoundException(errorMessage);
            }

            // The group's default time period, not the window above, bounds every later host,
            // workload and metric query.
            var defaultTimeInterval = new TimeInterval()
            {
                StartTime = defaultTimePeriod.StartTime,
                EndTime = defaultTimePeriod.EndTime
            };

            var newBaselineSystems = new List<PlanBaseSystem>();
            var newSolverSystems = new List<PlanSystem>();

            // Physical systems go to the solver list directly. A virtual system is replaced there
            // by each of its hosts, and each host carries the VM as an assigned guest. A VM with
            // no hosts appears only among the baseline systems.
            foreach (var system in systemGroup.Systems)
            {
                // Add the system to the baseline systems.
                AddSystemToBaselineSystems(newBaselineSystems, system);

                if (!system.IsVirtualSystem())
                {
                    await AddSystemToSolverSystems(newSolverSystems, system, null, defaultTimeInterval);
                    continue;
                }

                var hosts = await _systemService.GetHostsForVirtualMachineAsync(system.Id, defaultTimeInterval);
                foreach (var host in hosts)
                {
                    await AddSystemToSolverSystems(newSolverSystems, host, system, defaultTimeInterval);
                }
            }

            // Assign the changes back to the destination.
            destination.BaselineSystems = newBaselineSystems;
            // Both lists are replaced, not merged, so any systems already on the destination are
            // dropped.
            destination.Systems = newSolverSystems;
        }

        private void AddSystemToBaselineSystems(IList<PlanBaseSystem> list, Shared.Models.System system)
        {
            // found is true when no entry has this Id yet, so a system listed more than once is
            // added only once.
            var found = list.All(x => x.Id != system.Id);
            if (found)
            {
                // Convert from the source type to the destination type.
                var planBaseSystem = new PlanBaseSystem
                {
                    Id = system.Id,
                    Name = system.Name,
                    Platform = system.Platform,
                    Type = system.Type.ToString()
                };
                list.Add(planBaseSystem);
            }
        }

        private async Task AddSystemToSolverSystems(IList<PlanSystem> list, Shared.Models.System host, Shared.Models.System? vmGuest, TimeInterval defaultTimeInterval)
        {
            // A host is queried for metrics, workloads and VMs only on its first appearance. For
            // later guests on the same host, the guest is appended and the text is rebuilt.
            var system = list.FirstOrDefault(x => x.Id == host.Id);
            if (system == null)
            {
                // Each of these will return a null if no metric exists.
                var cpuAggregate = await GetMetricAggregateAsync(host, "CPU", "usage", defaultTimeInterval);
                var ioAggregate = await GetMetricAggregateAsync(host, "IO", "rate", defaultTimeInterval);

                // Get the workload.
                var workloadSet = await GetWorkloadSetAsync(host, defaultTimeInterval);

                // Get vms.
                var virtualSystems = await GetVirtualMachinesForSystemAsync(host, defaultTimeInterval);

                // Assign any guest virtual machines.
                var assignedVirtualSystems = new List<PlanBaseSystem>();
                if (vmGuest != null)
                {
                    assignedVirtualSystems.Add(new PlanBaseSystem
                    {
                        Id = vmGuest.Id,
                        Name = vmGuest.Name,
                        Platform = vmGuest.Platform,
                        Type = vmGuest.Type.ToString()
                    });
                }

                // Update the vm text.
                var virtualMachineText = BuildVirtualMachineText(assignedVirtualSystems, virtualSystems.Count);

                var newSystem = new PlanSystem();

                // Set the default values.
                newSystem.StartTime = defaultTimeInterval.StartTime.ToUnixTimeMilliseconds();
                newSystem.EndTime = defaultTimeInterval.EndTime.ToUnixTimeMilliseconds();
                newSystem.WorkloadSet = workloadSet.Name;
                newSystem.Workloads = workloadSet.Workloads.Select(x => new PlanWorkload { Name = x.Name }).ToList();
                newSystem.VirtualSystems = virtualSystems;
                newSystem.AssignedVirtualSystems = assignedVirtualSystems;
                newSystem.Cpu = cpuAggregate;
                newSystem.Io = ioAggregate;
                newSystem.HasError = false;
                // IsHost depends on the host having VMs over the interval, not on being reached
                // through a guest. A host returned for a VM still gets IsHost false when its own
                // VM list is empty.
                newSystem.IsHost = virtualSystems.Any();
                newSystem.VirtualMachineText = virtualMachineText;
                newSystem.UserSelectedTime = false;

                // Core System Properties
                newSystem.Id = host.Id;
                newSystem.Name = host.Name;
                newSystem.Platform = host.Platform;
                newSystem.Type = host.Type.ToString();

                // Add the new system to the collection.
                list.Add(newSystem);
            }
            else
            {
                // This is a new vm.
                if (vmGuest != null && system.AssignedVirtualSystems.All(x => x.Id != vmGuest.Id))
                {
                    system.AssignedVirtualSystems.Add(new PlanBaseSystem
                    {
                        Id = vmGuest.Id,
                        Name = vmGuest.Name,
                        Platform = vmGuest.Platform,
                        Type = vmGuest.Type.ToString()
                    });

                    system.VirtualMachineText = BuildVirtualMachineText(system.AssignedVirtualSystems, system.VirtualSystems.Count);
                }
            }
        }

        /// <summary>
        /// With no assigned VMs and 3 in total, this gives "and 3 more", and with none and 0 it
        /// gives "None". With vm1 and vm2 assigned and 5 in total, it gives "vm1, vm2 and 3 more".
        /// The count is shown even when it is 0, as in "vm1 and 0 more".
        /// </summary>
        private string BuildVirtualMachineText(IList<PlanBaseSystem> assignedVirtualSystems, int totalVMsCount)
        {
            if (assignedVirtualSystems == null)
            {
                throw new ArgumentNullException(nameof(assignedVirtualSystems));
            }

            if (assignedVirtualSystems.Any() == false)
            {
                return totalVMsCount > 0 ? $"and {totalVMsCount} more" : "None";
            }

            var additionalVmsCount = totalVMsCount - assignedVirtualSystems.Count;
            var assignedVms = "";
            var separator = "";
            foreach (var assignedVirtualSystem in assignedVirtualSystems)
            {
                assignedVms = $"{assignedVms}{separator}{assignedVirtualSystem.Name}";
                separator = ", ";
            }

            return $"{assignedVms} and {additionalVmsCount} more";
        }

        /// <summary>
        /// Only the first MetricDataValue is used. A missing data object throws NotFoundException,
        /// while data with no values yields null, which the plan stores as a missing aggregate.
        /// </summary>
        private async Task<decimal?> GetMetricAggregateAsync(Shared.Models.System system, string groupName, string metricName, IInterval interval)
        {
            var constraints = new GetMetricDataConstraints
            {
                SystemId = system.Id,
                GroupName = groupName,
                MetricName = metricName,
                Interval = interval,
                MetricType = MetricType.Aggregate
            };

            var cpuData = await _metricService.GetMetricDataAsync(constraints);
            if (cpuData == null)
            {
                var errorMessage = $"Unable to get {groupName} {metricName} aggregate for {system.Name}.";
                _logger.LogError(errorMessage);
                throw new Core.Exceptions.NotFoundException(errorMessage);
            }

            var value = cpuData.Values.OfType<MetricDataValue>().FirstOrDefault();
            return value?.Value;
        }

        private async Task<WorkloadSet> GetWorkloadSetAsync(Shared.Models.System system, IInterval interval)
        {
            var workloadSets = await _systemService.GetWorkloadSetsForSystemAsync(system.Id, interval);
            if (workloadSets != null && workloadSets.Any())
            {
                // The first set not named "Workload" or "<NONE>" (case-insensitive) is preferred,
                // then one named "Workload", and otherwise a new empty "<NONE>" set. This never
                // returns null, which the caller depends on when reading Name and Workloads.
                var workloadSet = workloadSets.FirstOrDefault(x => string.Equals("Workload", x.Name, StringComparison.OrdinalIgnoreCase) == false &&
                    string.Equals("<NONE>", x.Name, StringComparison.OrdinalIgnoreCase) == false);
                if (workloadSet != null)
                {
                    return workloadSet;
                }

                workloadSet = workloadSets.FirstOrDefault(x => string.Equals("Workload", x.Name, StringComparison.OrdinalIgnoreCase) == true);
                if (workloadSet != null)
                {
                    return workloadSet;
                }
            }

            return new WorkloadSet
            {
                Name = "<NONE>",
                Workloads = new List<Workload>()
            };
        }

        private async Task<List<PlanBaseSystem>> GetVirtualMachinesForSystemAsync(Shared.Models.System system, IInterval interval)
        {
            var newVmList = new List<PlanBaseSystem>();

            // The system is fetched again to test IsHostSystem. An unknown id or a non-host gives
            // an empty list, never null, because callers read Count and Any.
            var host = await _systemService.FindByIdAsync(system.Id);
            if (host != null && host.IsHostSystem())
            {
                var virtualMachines = await _systemService.GetVirtualMachinesForSystemAsync(system.Id, interval);
                if (virtualMachines != null && virtualMachines.Any())
                {
                    foreach (var vm in virtualMachines)
                    {
                        newVmList.Add(new PlanBaseSystem
                        {
                            Id = vm.Id,
                            Name = vm.Name,
                            Platform = vm.Platform,
                            Type = vm.Type.ToString()
                        });
                    }
                }
            }

            return newVmList;
        }

    }
}
