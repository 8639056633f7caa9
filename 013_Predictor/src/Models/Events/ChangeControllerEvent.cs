/*
 * Validates a controller change against the solve model held by the validation context, and
 * applies the change to that model as it goes. Validate resolves the event's System to a context
 * system and rejects it if it is missing, virtual, cloud or cluster. It then replaces System with
 * a copy built from the found system. If a Controller definition was given, it is looked up by id,
 * and each listed controller profile receives IoPathCount as Servers plus that definition. Errors
 * are yielded per field, with list entries named by their position.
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
    public class ChangeControllerEvent : PredictionEvent, IChangeHardwareEvent
    {
        [Required]
        public PredictionEventSystem System { get; set; }

        [Required]
        [NotEmpty(ErrorMessage = "At least 1 controller is required.", AllowNull = false)]
        [ItemsNotNull]
        public IList<string> Controllers { get; set; } = new List<string>();

        public ControllerDefinition Controller { get; set; }

        /// <summary>
        /// Serialized under the JSON name "Servers" and copied into the Servers value of each
        /// selected controller profile.
        /// </summary>
        [JsonProperty("Servers")]
        [Required]
        public int IoPathCount { get; set; }

        [Required]
        public override EventType Type => EventType.ChangeController;

        /// <summary>
        /// Validate is an iterator, so nothing here runs until the results are enumerated, not even
        /// the null check. The context's controller profiles change only as far as a caller
        /// enumerates.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null) throw new ArgumentNullException(nameof(validationContext));

            // Does anything only for the Controllers validation type; otherwise it yields nothing
            // and changes nothing.
            if (validationContext.IsValidationType(ValidationType.Controllers))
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
                        // Names the system by its display name when the context has one, and falls
                        // back to the raw id.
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
                        // Replaces the caller's System with one built from the resolved context
                        // system.
                        System = new PredictionEventSystem(system);

                        if (Controller != null)
                        {
                            var controllerDefinitionService = validationContext.GetRequiredService<IHardwareDefinitionService>();
                            // Waits on the async lookup synchronously, because an iterator method
                            // cannot await; a found definition replaces the caller's object.
                            var controllerDefinition = controllerDefinitionService.FindControllerDefinitionByIdAsync(Controller.Id).GetAwaiter().GetResult();
                            if (controllerDefinition == null)
                            {
                                yield return new ValidationResult($"Controller '{Controller.Id}' was not found.", new[] { nameof(Controller) });
                            }
                            else
                            {
                                Controller = controllerDefinition;
                            }
                        }

                        // Position within Controllers, used for member names; for example, the
                        // second id is reported as "Controllers[1]".
                        int index = 0;

                        foreach (var id in Controllers)
                        {
                            // If the system has a null Controllers map, every listed id is
                            // reported as not found. Duplicate ids are processed once per
                            // occurrence.
                            if (system.Controllers != null && system.Controllers.TryGetValue(id, out var controller))
                            {
                                if (controller.Definition == null)
                                {
                                    yield return new ValidationResult($"Controller '{id}' requires assignment.", new[] { $"{nameof(Controllers)}[{index}]" });
                                }
                                else
                                {
                                    // Writes straight into the context's controller profile. The
                                    // definition is replaced only when a Controller was supplied;
                                    // otherwise only the count changes.
                                    system.Controllers[id].Servers = IoPathCount;
                                    if (Controller != null)
                                        system.Controllers[id].Definition = Controller;
                                }
                            }
                            else
                            {
                                yield return new ValidationResult($"Controller '{id}' was not found.", new[] { $"{nameof(Controllers)}[{index}]" });
                            }

                            index++;
                        }
                    }
                }
            }
        }
    }
}
