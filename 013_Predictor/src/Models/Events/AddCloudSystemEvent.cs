/*
 * Validates a request to add a cloud system and, as it validates, resolves the disk and instance
 * references through the hardware definition service and registers the system on the validation
 * context. Validate is an iterator, so the lookups, the replacement of Disk and Instances with
 * stored definitions, and the AddSystem call happen only while the caller enumerates the results.
 * If the caller stops early, the later steps never run. Problems are yielded instead of thrown, so
 * one pass can report several, and the system is still registered when only the platform, disk or
 * instance checks fail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Core.Attributes;
using Predictor.Extensions;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Services;
using Predictor.Services.Solve;

namespace Predictor.Models.Events
{
    public class AddCloudSystemEvent : AddSystemEvent, ICloudAutoSizeEvent
    {
        /// <summary>
        /// Only these two platforms pass the platform check. The error message lists them joined by
        /// commas, for example "[Amazon,Azure]".
        /// </summary>
        private static readonly PlatformType[] ValidPlatformTypes =
        {
            PlatformType.Amazon,
            PlatformType.Azure
        };

        /// <summary>
        /// Entries need only carry an Id. Validate looks each one up and replaces the whole list
        /// with the stored definitions that exist and match the platform.
        /// </summary>
        [RequiredUnlessPropertySet(nameof(AutoSize))]
        [NotWith(nameof(AutoSize))]
        public IList<InstanceDefinition> Instances { get; set; }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext is null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            // All gets its own message and is then skipped by the allowed-platform check, so it
            // never also gets the longer message.
            if (Platform == PlatformType.All)
            {
                yield return new ValidationResult("All is not a valid platform.", new[] { nameof(Platform) });
            }
            else if (!ValidPlatformTypes.Any(x => x == Platform))
            {
                yield return new ValidationResult(
                    $"{Platform} is not a valid platform when adding a cloud system.  Valid platforms: [{string.Join(",", ValidPlatformTypes)}]",
                    new[] { nameof(Platform) });
            }

            // GetRequiredService throws if no IHardwareDefinitionService can be resolved from the
            // context's service provider.
            var hardwareService = validationContext.GetRequiredService<IHardwareDefinitionService>();
            var disks = new List<DiskProfile>();

            if (Disk != null)
            {
                // The async lookup is blocked on here because an iterator method cannot await.
                var def = hardwareService.FindDiskDefinitionByIdAsync(Disk.Id).GetAwaiter().GetResult();
                // A missing definition and a platform mismatch are reported separately. A disk
                // whose definition has platform All fits any platform.
                if (def == null)
                {
                    yield return new ValidationResult($"Disk '{Disk.Id}' was not found.",
                        new[] { nameof(Disk) });
                }
                else if (def.Platform != PlatformType.All && def.Platform != Platform)
                {
                    yield return new ValidationResult(
                        $"Disk '{Disk.Id}' cannot be applied to platform '{Platform}'.",
                        new[] { nameof(Disk) });
                }
                else
                {
                    // The request's disk is swapped for the full stored definition, then one
                    // profile is built per DiskCount. For example, DiskCount 3 gives "Disk 1",
                    // "Disk 2" and "Disk 3", each on one server. With DiskCount 0 or less the list
                    // stays empty and Disks is later set to null.
                    Disk = def;

                    for (var i = 0; i < DiskCount; i++)
                    {
                        disks.Add(new DiskProfile { Definition = Disk, Name = $"Disk {i + 1}", Servers = 1 });
                    }
                }
            }

            if (Instances != null)
            {
                // Unlike disks, instances must match the platform exactly, and All does not count
                // as a match. Entries that are not found or do not match are reported and left
                // out, so afterwards Instances holds only resolved definitions and may be empty.
                var replaceInstances = new List<InstanceDefinition>();
                foreach (var invalidInstance in Instances)
                {
                    var instance =
                        hardwareService.FindInstanceDefinitionByIdAsync(invalidInstance.Id).GetAwaiter().GetResult();
                    if (instance == null)
                    {
                        yield return new ValidationResult(
                            $"Instance '{invalidInstance.Id}' was not found.",
                            new[] { nameof(Instances) });
                    }
                    else if (instance.Platform != Platform)
                    {
                        yield return new ValidationResult(
                            $"Instance '{invalidInstance.Id}' cannot be applied to platform '{Platform}'.",
                            new[] { nameof(Instances) });
                    }
                    else
                    {
                        replaceInstances.Add(instance);
                    }
                }

                Instances = replaceInstances;
            }

            // The earlier check already reports any platform other than Amazon or Azure, so an
            // AutoSize request on such a platform yields both errors.
            if (AutoSize && Platform != PlatformType.Amazon && Platform != PlatformType.Azure)
            {
                yield return new ValidationResult("AutoSize can only be used with 'Amazon' or 'Azure' platform.",
                    new[] { nameof(AutoSize) });
            }

            if (System == null)
            {
                yield return new ValidationResult("System is required.", new[] { nameof(System) });
            }
            else
            {
                // The system is registered on the context with only the first resolved instance,
                // which is null when none resolved. Disk names are unique, so ToDictionary never
                // meets a duplicate key.
                validationContext.AddSystem(new SolveModelContextSystem(System)
                {
                    IsNewSystem = true,
                    Platform = Platform.ToString(),
                    Type = Shared.Models.SystemType.Cloud,
                    AutoSize = AutoSize,
                    Instance = new InstanceProfile { Definition = Instances?.FirstOrDefault() },
                    Disks = disks.Any() ? disks.ToDictionary(x => x.Name, x => x) : null
                });
            }
        }
    }
}
