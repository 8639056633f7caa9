/*
 * Validates a CPU change and applies the resolved CPU definition to the targeted system in the
 * context's solve model. After the null check, it runs only when the context's IsValidation check
 * passes. It rejects missing, virtual, cloud and cluster systems, then replaces System with a copy
 * built from the context system. The CPU is looked up by id in the hardware definition service;
 * when found, it replaces both the event's Cpu and the system's CPU profile definition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Extensions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Predictor.Extensions;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Services;
using Predictor.Services.Solve;
using Shared.Extensions;

namespace Predictor.Models.Events
{
    public class ChangeCpuEvent : PredictionEvent, IChangeHardwareEvent
    {
        [Required]
        public PredictionEventSystem System { get; set; }

        [Required]
        public CpuDefinition Cpu { get; set; }

        [Required]
        public override EventType Type => EventType.ChangeCpu;

        /// <summary>
        /// As an iterator, this body runs only when its results are enumerated, so the null check
        /// and the writes to the context happen at that point.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null) throw new ArgumentNullException(nameof(validationContext));

            if (validationContext.IsValidation())
            {
                if (System == null)
                {
                    yield return new ValidationResult("System is required.", new[] { nameof(System) });
                }
                else
                {
                    var system = validationContext.FindSystem(System);

                    if (system == null)
                    {
                        var systemName = validationContext.FindSystemName(System.Id) ?? System.Id;
                        yield return new ValidationResult($"System '{systemName}' was not found for the event.", new[] { nameof(System) });
                    }
                    else if (system.IsVirtualSystem())
                    {
                        var systemName = validationContext.FindSystemName(System.Id) ?? System.Id;
                        yield return new ValidationResult($"Event cannot be applied to virtual system '{systemName}'.", new[] { nameof(System) });
                    }
                    else if (system.IsCloudSystem())
                    {
                        var systemName = validationContext.FindSystemName(System.Id) ?? System.Id;
                        yield return new ValidationResult($"Event cannot be applied to cloud system '{systemName}'.", new[] { nameof(System) });
                    }
                    else if (system.IsClusterSystem())
                    {
                        var systemName = validationContext.FindSystemName(System.Id) ?? System.Id;
                        yield return new ValidationResult($"Event cannot be applied to cluster system '{systemName}'.", new[] { nameof(System) });
                    }
                    else
                    {
                        System = new PredictionEventSystem(system);

                        // A missing CPU profile or profile definition is reported, but it does not
                        // stop the lookup below, so a valid Cpu is still resolved.
                        if (system.Cpu?.Definition == null)
                        {
                            yield return new ValidationResult("Cpu profile requires assignment.", new[] { nameof(Cpu) });
                        }

                        var hardwareDefinitionService = validationContext.GetRequiredService<IHardwareDefinitionService>();
                        // Blocks on the async lookup, since an iterator method cannot await.
                        var cpuDefinition = hardwareDefinitionService.FindCpuDefinitionByIdAsync(Cpu.Id).GetAwaiter().GetResult();
                        if (cpuDefinition == null)
                        {
                            yield return new ValidationResult($"Cpu '{Cpu.Id}' was not found.", new[] { nameof(Cpu) });
                        }
                        else
                        {
                            Cpu = cpuDefinition;

                            // If the system has no CPU profile at all, only the event's Cpu is
                            // updated; the error above was already yielded for that case.
                            if (system.Cpu != null)
                                system.Cpu.Definition = cpuDefinition;
                        }
                    }
                }
            }
        }
    }
}
