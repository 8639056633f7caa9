/*
 * Checks each auto-sizing cloud event in a prediction step and, during solve validation, picks the
 * cloud instances it could be sized to. First it reports every later event in the same step that
 * changes hardware on the same system. For a solve, it then looks up the event's system, which
 * must exist and have workloads. It totals the memory and disk transfer rate of the source systems
 * behind those workloads, then searches current instance definitions of the event's platform that
 * meet both totals. Host systems are totalled from the VM entries in their model input JSON, and
 * other systems from their own system definition.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Core.Extensions;
using Core.Sorting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Predictor.Configuration;
using Predictor.Extensions;
using Predictor.Models.Events;
using Predictor.Models.Hardware;
using Predictor.Services;
using Predictor.Services.Solve;
using Shared.Extensions;

namespace Predictor.Models.Validation
{
    /// <summary>
    /// Validate is an iterator, so nothing runs until the results are enumerated, including the
    /// argument checks. eventItem.Instances is assigned only when enumeration gets past the
    /// workload checks.
    /// </summary>
    public class AutoSizeNoHardwareStepValidationRule : IStepValidationRule
    {
        private readonly ILogger<AutoSizeNoHardwareStepValidationRule> _logger;
        /// <summary>
        /// Its FilterAutoSizeTransferRate flag gates every transfer rate sum. When the flag is off,
        /// both transfer totals stay 0 and the instance search's TransferRate &gt;= 0 condition
        /// matches on any non-negative rate.
        /// </summary>
        private readonly PredictorOptions _options;

        public AutoSizeNoHardwareStepValidationRule(
            IOptionsSnapshot<PredictorOptions> optionsAccessor,
            ILoggerFactory loggerFactory)
        {
            _options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));

            if (loggerFactory == null)
                throw new ArgumentNullException(nameof(loggerFactory));

            _logger = loggerFactory.CreateLogger<AutoSizeNoHardwareStepValidationRule>();
        }

        public IEnumerable<ValidationResult> Validate(PredictionStep step, ValidationContext context)
        {
            if (step == null) throw new ArgumentNullException(nameof(step));
            if (context == null) throw new ArgumentNullException(nameof(context));

            foreach (var eventItem in step.Events.OfType<ICloudAutoSizeEvent>())
            {
                if (!eventItem.AutoSize)
                    continue;

                // See if another event in this step is trying to modify the hardware to the same system.
                // Return a validation error if so.
                var autoSizeEventIndex = step.Events.IndexOf(eventItem);

                // The scan starts just after the auto-size event, so change-hardware events placed
                // before it in the list are not reported. Each match yields its own error, keyed
                // to that event's index.
                for (var changeHWEventIndex = autoSizeEventIndex + 1;
                    changeHWEventIndex < step.Events.Count;
                    changeHWEventIndex++)
                {
                    var changeHWEvent = step.Events[changeHWEventIndex] as IChangeHardwareEvent;

                    if (changeHWEvent == null || changeHWEvent.System.Id != eventItem.System.Id)
                        continue;

                    // The log uses the name carried on the change event, while the returned
                    // message resolves the name through the context.
                    _logger.LogDebug($"Change hardware event '{changeHWEvent.Order}' with system '{changeHWEvent.System.Name ?? changeHWEvent.System.Id}' " +
                                     $"must be in a later step than '{step.Number}' " +
                                     $"with auto size event '{eventItem.Order}'.");

                    yield return new ValidationResult(
                        $"Change hardware event '{changeHWEvent.Order}' with system '{context.FindSystemName(eventItem.System.Id) ?? eventItem.System.Id}' " +
                        $"must be in a later step than '{step.Number}' " +
                        $"with auto size event '{eventItem.Order}'.", 
                        new[] { $"{nameof(PredictionStep.Events)}[{changeHWEventIndex}]" });
                }

                // Find the source system in the context if validating a solve model.
                if (context.IsSolveValidation())
                {
                    // An error here, or on the workload check below, ends processing of this event
                    // via continue, so no instance search runs and Instances is left as it was.
                    var system = context.FindSystem(eventItem.System);

                    if (system == null)
                    {
                        yield return new ValidationResult(
                            $"System '{context.FindSystemName(eventItem.System.Id) ?? eventItem.System.Id}' was not found for the step.", 
                            new[] { $"{nameof(PredictionStep.Events)}[{autoSizeEventIndex}]" });

                        continue;
                    }

                    if (!system.HasWorkloads())
                    {
                        yield return new ValidationResult(
                            $"Auto size event system '{context.FindSystemName(eventItem.System.Id) ?? eventItem.System.Id}' " +
                            $"must have workloads assigned within step '{step.Number}'.", 
                            new[] { $"{nameof(PredictionStep.Events)}[{autoSizeEventIndex}]" });

                        continue;
                    }

                    // Aggregate the memory of host workloads.
                    var hostWorkloads = system
                        .WorkloadSet
                        .Workloads
                        .OfType<SolveModelContextWorkload>()
                        .Select(x => new { x, srcSys = GetSourceSystem(x.SourceSystem) })
                        .ToList();

                    // Groups workloads by host source system, so each host's model input is parsed
                    // once. Per host, only VMs whose vmName is among the group's workload names
                    // add to the totals.
                    var virtualConstraint = hostWorkloads
                        .Where(x => x.srcSys != null && x.srcSys.IsHostSystem())
                        .GroupBy(x => x.srcSys)
                        .Aggregate(new AutoSizeSystemConstraint
                        {
                            Memory = 0M, 
                            TransferRate = 0M
                        }, (constraint, grouping) =>
                        {
                            // Any missing or wrongly typed piece of the JSON returns the running
                            // total unchanged, so that host adds nothing.
                            if (grouping.Key.ModelInput == null ||
                                !JObject.Parse(grouping.Key.ModelInput).TryGetValue("system_definition", out JToken sysDefToken) || 
                                !(sysDefToken is JObject jSysDef))
                                return constraint;

                            // The JSON key lookup ignores case, but the hostName value must equal
                            // the host's Name exactly.
                            if (!jSysDef.TryGetValue("vmware_definition", out JToken vmWareToken) ||
                                !(vmWareToken is JObject vmWare) ||
                                !vmWare.TryGetValue("hostName", StringComparison.InvariantCultureIgnoreCase, out JToken hnToken) ||
                                !string.Equals(hnToken.Value<string>(), grouping.Key.Name))
                                return constraint;

                            if (!vmWare.TryGetValue("vmware_vm", out JToken vmwVmToken) ||
                                !(vmwVmToken is JArray vmwVmArray))
                                return constraint;
                                
                            // The workload names of this host's group. String lookups here use the
                            // default ordinal comparison, so VM names must match workload names in
                            // the same case.
                            var wlLookup = grouping
                                .Select(x => x.x.Name)
                                .ToImmutableHashSet();

                            // Memory
                            var aggregateHwConstraints = vmwVmArray.Aggregate(
                                new AutoSizeSystemConstraint
                                {
                                    Memory = 0M, 
                                    TransferRate = 0M
                                }, (hostConstraint, vmToken) =>
                            {
                                if (!(vmToken is JObject vmObj))
                                    return hostConstraint;

                                if (!vmObj.TryGetValue("vmName", StringComparison.InvariantCultureIgnoreCase, out JToken vmNameToken))
                                    return hostConstraint;

                                if (!wlLookup.Contains(vmNameToken.Value<string>()))
                                    return hostConstraint;

                                // Memory is added before the transfer rate checks, so it counts
                                // even when transfer filtering is off or the VM has no IO devices.
                                if (vmObj.TryGetValue("memory", StringComparison.InvariantCultureIgnoreCase, out JToken vmMemToken))
                                    hostConstraint.Memory += GetDecimal(vmMemToken);

                                if (!_options.FilterAutoSizeTransferRate ||
                                    !vmObj.TryGetValue("vm_io_device", out JToken vmIoToken) || 
                                    !(vmIoToken is JArray vmIoArray))
                                    return hostConstraint;

                                // Sums only devices whose ioClass is disk, reading kbRead and
                                // kbWrite straight from the device object. Missing fields count as
                                // 0. Example: kbRead 1536 and kbWrite 512 give (1536 + 512) / 1024
                                // = 2.
                                hostConstraint.TransferRate += vmIoArray.Aggregate(0M, (dataTotal, next) =>
                                {
                                    if (!(next is JObject ioDefObj))
                                        return dataTotal;

                                    if (!ioDefObj.TryGetValue("ioClass", out JToken ioClassToken) ||
                                        !string.Equals(ioClassToken.Value<string>(), "disk", StringComparison.InvariantCultureIgnoreCase))
                                        return dataTotal;

                                    var kbReadToken = ioDefObj["kbRead"];
                                    var kbRead = kbReadToken != null ? GetDecimal(kbReadToken) : 0M;

                                    var kbWriteToken = ioDefObj["kbWrite"];
                                    var kbWrite = kbWriteToken != null ? GetDecimal(kbWriteToken) : 0M;

                                    var rate = (kbRead + kbWrite) / 1024.0M;

                                    return dataTotal + rate;
                                });

                                return hostConstraint;
                            });

                            // Adds this host's VM totals into the running constraint for all
                            // hosts.
                            constraint.Memory += aggregateHwConstraints.Memory;
                            constraint.TransferRate += aggregateHwConstraints.TransferRate;

                            return constraint;
                        });
                    
                    // Aggregate the memory of other workloads.
                    var otherConstraint = hostWorkloads
                        .Where(x => x.srcSys != null && !x.srcSys.IsHostSystem())
                        .DistinctBy(x => x.srcSys.Id)
                        .Aggregate(new AutoSizeSystemConstraint
                        {
                            Memory = 0M,
                            TransferRate = 0M
                        }, (constraint, workload) =>
                        {
                            var memory = 0M;
                            var xfer = 0M;

                            if (workload.srcSys.ModelInput != null)
                            {
                                var jMod = JObject.Parse(workload.srcSys.ModelInput);

                                if (jMod.TryGetValue("system_definition", out var jSysDef) &&
                                    jSysDef is JObject sysObj)
                                {
                                    // A memory value that cannot be converted gives 0, which can
                                    // trigger the cloud profile fallback below.
                                    if (sysObj.TryGetValue("memory", out var jMemToken))
                                        memory = GetDecimal(jMemToken);

                                    if (_options.FilterAutoSizeTransferRate &&
                                        sysObj.TryGetValue("io_definition", out var jIoDef) &&
                                        jIoDef is JObject ioObj)
                                    {
                                        // For Windows systems whose model input has sourceID
                                        // mideno, the total is divided by 1024 again. Example:
                                        // 2048 KB of reads and writes gives 2, then 2 / 1024 ≈
                                        // 0.00195.
                                        xfer = GetIODataTotalInMB(ioObj);

                                        if (string.Equals(workload.srcSys.Platform, "windows", StringComparison.InvariantCultureIgnoreCase) &&
                                            jMod.TryGetValue("sourceID", out var srcIdToken) &&
                                            string.Equals(srcIdToken.Value<string>(), "mideno", StringComparison.InvariantCultureIgnoreCase))
                                            xfer = xfer / 1024.0M;
                                    }
                                }
                            }

                            // Memory fallback for imported cloud data by getting Memory from profile if model input memory is 0.
                            if (memory == 0 && workload.srcSys.IsCloudSystem() && workload.srcSys.HasSystemProfile())
                            {
                                memory = workload.srcSys.Instance.Definition.Memory;
                            }

                            constraint.Memory += memory;
                            constraint.TransferRate += xfer;
                            return constraint;
                        });

                    // Search for instances of the requested platform that fits the constraints.
                    var hwDefService = context.GetRequiredService<IHardwareDefinitionService>();

                    // Platforms are compared as integers, so the event's and the definition's
                    // platform enums must share numeric values. Each candidate must cover the
                    // combined host and non-host totals. Results are ordered by relative
                    // performance, then vCPUs, memory and transfer rate. The async call is waited
                    // on synchronously because iterators cannot await.
                    eventItem.Instances = hwDefService.FindInstanceDefinitionsAsync(
                        x => x.IsCurrent && 
                             (int)x.Platform == (int)eventItem.Platform &&
                             x.Memory >= (virtualConstraint.Memory + otherConstraint.Memory) &&
                             x.TransferRate >= (virtualConstraint.TransferRate + otherConstraint.TransferRate),
                        new SortingConstraints("RelativePerformance,VCpus,Memory,TransferRate"))
                    .GetAwaiter()
                    .GetResult();
                    
                    // No instances were found.
                    if (!eventItem.Instances.Any())
                    {
                        // The error points at the event's AutoSize member rather than at the event
                        // as a whole.
                        yield return new ValidationResult(
                            $"Could not find any instances of platform '{eventItem.Platform}' for automatic sizing.",
                            new[] { $"{nameof(PredictionStep.Events)}[{autoSizeEventIndex}].{nameof(IAutoSizeEvent.AutoSize)}" });
                    }
                }
            }
        }

        /// <summary>
        /// Follows the SourceSystem chain to the first system that has model input. If none has it,
        /// the last system in the chain is returned anyway, and its null ModelInput makes it add
        /// nothing except a possible cloud memory fallback. A null argument returns null, and such
        /// workloads are filtered out by the srcSys null checks.
        /// </summary>
        private SolveModelContextSystem GetSourceSystem(SolveModelContextSystem system)
        {
            if (system?.ModelInput != null) return system;
            if (system?.SourceSystem != null) return GetSourceSystem(system.SourceSystem);
            return system;
        }

        /// <summary>
        /// Converts a JSON token to decimal. Any conversion failure is logged at debug level and
        /// counted as 0, so bad values shrink the totals instead of failing validation.
        /// </summary>
        private decimal GetDecimal(JToken token)
        {
            try
            {
                return token.Value<decimal>();
            }
            catch (Exception e)
            {
                _logger.LogDebug($"Unable to convert value '{token}' to decimal value.", e);

                return 0M;
            }
        }

        /// <summary>
        /// Totals disk throughput from system_definition.io_definition. Unlike the VM path, kbRead
        /// and kbWrite sit under each device's io_data object. Missing arrays or fields give 0, and
        /// each disk device adds (kbRead + kbWrite) / 1024.
        /// </summary>
        private decimal GetIODataTotalInMB(JObject ioDefObj)
        {
            if (!ioDefObj.TryGetValue("io_device", out JToken token) ||
                !(token is JArray ioDevice))
                return 0M;

            return ioDevice.Aggregate(0M, (dataTotal, next) =>
            {
                if (!(next is JObject ioDefObj))
                    return dataTotal;

                if (!ioDefObj.TryGetValue("ioClass", out JToken ioClassToken) ||
                    !string.Equals(ioClassToken.Value<string>(), "disk",
                        StringComparison.InvariantCultureIgnoreCase))
                    return dataTotal;

                if (!ioDefObj.TryGetValue("io_data", out JToken ioDataToken) ||
                    !(ioDataToken is JObject ioDataObj))
                    return dataTotal;

                var kbRead = ioDataObj.TryGetValue("kbRead", out JToken kbReadToken) ? GetDecimal(kbReadToken) : 0M;
                var kbWrite = ioDataObj.TryGetValue("kbWrite", out JToken kbWriteToken) ? GetDecimal(kbWriteToken) : 0M;
                var rate = (kbRead + kbWrite) / 1024.0M;

                return dataTotal + rate;
            });
        }

        /// <summary>
        /// Mutable accumulator that the aggregation lambdas change in place and return. Each
        /// Aggregate call is seeded with a new instance, so totals never carry over between events
        /// or hosts.
        /// </summary>
        private class AutoSizeSystemConstraint
        {
            public decimal Memory { get; set; }

            public decimal TransferRate { get; set; }
        }
    }
}
