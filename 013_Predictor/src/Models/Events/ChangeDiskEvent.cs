/*
 * Validates a disk change and applies it to the disk profiles of the targeted system in the
 * context's solve model. It runs only for the Disks validation type. It resolves System to a
 * context system and rejects missing, virtual and cluster systems; cloud systems are not rejected
 * here. An optional Disk definition is resolved by id before the listed disks are visited. Each
 * found disk that already has a definition then receives ServerCount as Servers and, when given,
 * the resolved definition. Each failure is yielded with the field or list position it concerns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Extensions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Predictor.Extensions;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Models.Validation;
using Predictor.Services;
using Predictor.Services.Solve;
using Shared.Extensions;

namespace Predictor.Models.Events
{
    public class ChangeDiskEvent : PredictionEvent, IChangeHardwareEvent
    {
        [Required]
        public PredictionEventSystem System { get; set; }

        [Required]
        [NotEmpty(ErrorMessage = "At least 1 disk is required.", AllowNull = false)]
        [ItemsNotNull]
        public IList<string> Disks { get; set; } = new List<string>();

        public DiskDefinition Disk { get; set; }

        /// <summary>
        /// Bound to the JSON name "Servers". It is 0 when the payload omits it, since Required
        /// never fails on a non-nullable int.
        /// </summary>
        [JsonProperty("Servers")]
        [Required]
        public int ServerCount { get; set; }

        [Required]
        public override EventType Type => EventType.ChangeDisk;

        /// <summary>
        /// Because this is an iterator, the disk profiles are updated only as the results are
        /// enumerated, in between the yielded errors.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null) throw new ArgumentNullException(nameof(validationContext));

            if (validationContext.IsValidationType(ValidationType.Disks))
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
                    else if (system.IsClusterSystem())
                    {
                        var systemName = validationContext.FindSystemName(System.Id) ?? System.Id;
                        yield return new ValidationResult($"Event cannot be applied to cluster system '{systemName}'.", new[] { nameof(System) });
                    }
                    else
                    {
                        System = new PredictionEventSystem(system);

                        // Resolved before the loop so that the loop assigns the service's instance
                        // rather than the caller's object.
                        if (Disk != null)
                        {
                            var diskDefinitionService = validationContext.GetRequiredService<IHardwareDefinitionService>();
                            var diskDefinition = diskDefinitionService.FindDiskDefinitionByIdAsync(Disk.Id).GetAwaiter().GetResult();
                            if (diskDefinition == null)
                            {
                                yield return new ValidationResult($"Disk '{Disk.Id}' was not found.", new[] { nameof(Disk) });
                            }
                            else
                            {
                                Disk = diskDefinition;
                            }
                        }

                        // Position within Disks, used for member names; for example, the third id
                        // is reported as "Disks[2]".
                        int index = 0;

                        foreach (var id in Disks)
                        {
                            // If the system has a null Disks map, every listed id is reported as
                            // not found. Duplicates are handled once per occurrence.
                            if (system.Disks != null && system.Disks.TryGetValue(id, out var disk))
                            {
                                // A disk that exists but has no definition yet is reported and
                                // left unchanged, including its Servers value.
                                if (disk.Definition == null)
                                {
                                    yield return new ValidationResult($"Disk '{id}' requires assignment.", new[] { $"{nameof(Disks)}[{index}]" });
                                }
                                else
                                {
                                    system.Disks[id].Servers = ServerCount;
                                    if (Disk != null)
                                        system.Disks[id].Definition = Disk;
                                }
                            }
                            else
                            {
                                yield return new ValidationResult($"Disk '{id}' was not found.", new[] { $"{nameof(Disks)}[{index}]" });
                            }

                            index++;
                        }
                    }
                }
            }
        }
    }
}
