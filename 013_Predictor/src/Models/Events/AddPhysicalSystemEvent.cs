/*
 * Validates a request to add a physical system. It resolves the disk, controller and CPU
 * references through the hardware definition service, replaces each with its stored definition
 * when found and compatible with the platform, and registers the new system on the validation
 * context. Because Validate is an iterator, the lookups, replacements and registration run only
 * while the caller enumerates the results. Problems are yielded, not thrown, and the system is
 * registered whenever System is set, even if hardware checks failed.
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
    public class AddPhysicalSystemEvent : AddSystemEvent
    {
        [Required]
        public CpuDefinition Cpu { get; set; }

        [Required]
        public ControllerDefinition Controller { get; set; }

        /// <summary>
        /// This is serialized as NumControllers. Validation builds one controller profile per unit.
        /// </summary>
        [JsonProperty("NumControllers")]
        [Core.Attributes.Range(1, 4096)]
        public int ControllerCount { get; set; }

        /// <summary>
        /// AutoSize is hidden from JSON and marked unsupported, so a physical system cannot request
        /// automatic sizing.
        /// </summary>
        [JsonIgnore]
        [NotSupported(ErrorMessage = "Automatic sizing is not supported.")]
        public override bool AutoSize { get; set; }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext is null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            // Unlike the cloud event, any platform other than All is accepted here.
            if (Platform == PlatformType.All)
            {
                yield return new ValidationResult("All is not a valid platform.", new[] { nameof(Platform) });
            }

            var hardwareService = validationContext.GetRequiredService<IHardwareDefinitionService>();
            var disks = new List<DiskProfile>();
            var controllers = new List<ControllerProfile>();

            // A disk definition with platform All fits every platform; any other platform must
            // match exactly.
            if (Disk != null)
            {
                var def = hardwareService.FindDiskDefinitionByIdAsync(Disk.Id).GetAwaiter().GetResult();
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
                    Disk = def;

                    // For example, DiskCount 2 yields "Disk 1" and "Disk 2". Because the names are
                    // unique, the dictionary built later has no duplicate keys.
                    for (var i = 0; i < DiskCount; i++)
                    {
                        disks.Add(new DiskProfile { Definition = Disk, Name = $"Disk {i + 1}", Servers = 1 });
                    }
                }
            }

            // Controllers follow the same three outcomes as disks: not found, wrong platform, or
            // replaced by the stored definition.
            if (Controller != null)
            {
                var def = hardwareService.FindControllerDefinitionByIdAsync(Controller.Id).GetAwaiter().GetResult();
                if (def == null)
                {
                    yield return new ValidationResult($"Controller '{Controller.Id}' was not found.",
                        new[] { nameof(Controller) });
                }
                else if (def.Platform != PlatformType.All && def.Platform != Platform)
                {
                    yield return new ValidationResult(
                        $"Controller '{Controller.Id}' cannot be applied to platform '{Platform.ToString()}'.",
                        new[] { nameof(Controller) });
                }
                else
                {
                    Controller = def;

                    // For example, ControllerCount 2 yields "Controller 1" and "Controller 2".
                    // Both share the one resolved definition and are each counted on one server.
                    for (var i = 0; i < ControllerCount; i++)
                    {
                        controllers.Add(new ControllerProfile
                            { Definition = this.Controller, Name = $"Controller {i + 1}", Servers = 1 });
                    }
                }
            }

            // The CPU is only resolved and checked; no per-unit profiles are built for it.
            if (Cpu != null)
            {
                var def = hardwareService.FindCpuDefinitionByIdAsync(Cpu.Id).GetAwaiter().GetResult();
                if (def == null)
                {
                    yield return new ValidationResult($"Cpu '{Cpu.Id}' was not found.",
                        new[] { nameof(Cpu) });
                }
                else if (def.Platform != PlatformType.All && def.Platform != Platform)
                {
                    yield return new ValidationResult(
                        $"Cpu '{Cpu.Id}' cannot be applied to platform '{Platform.ToString()}'.",
                        new[] { nameof(Cpu) });
                }
                else
                {
                    Cpu = def;
                }
            }

            if (System == null)
            {
                yield return new ValidationResult("System is required.", new[] { nameof(System) });
            }
            else
            {
                // Cpu is replaced only when its lookup succeeds, so after a failed lookup the
                // request's own Cpu object goes into the profile. Empty disk or controller lists
                // become null instead of empty dictionaries.
                validationContext.AddSystem(new SolveModelContextSystem(System)
                {
                    IsNewSystem = true,
                    Type = Shared.Models.SystemType.Physical,
                    Platform = Platform.ToString(),
                    Cpu = new CpuProfile { Definition = Cpu },
                    Disks = disks.Any() ? disks.ToDictionary(x => x.Name, x => x) : null,
                    Controllers = controllers.Any() ? controllers.ToDictionary(x => x.Name, x => x) : null
                });
            }
        }
    }
}
