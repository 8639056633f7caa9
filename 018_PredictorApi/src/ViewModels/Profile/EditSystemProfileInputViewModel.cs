/*
 * Input for editing a whole system profile, made of optional CPU, instance, controller and disk
 * parts. Validate refuses an Instance sent together with Cpu or with Controllers.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Attributes;

namespace Predictor.Api.ViewModels.Profile;

public class EditSystemProfileInputViewModel : IValidatableObject
{
  public EditCpuProfileInputViewModel Cpu { get; set; }
  public EditInstanceProfileInputViewModel Instance { get; set; }
  /// <summary>
  /// Per the attribute flags, the collection may be left out; when it is sent, it must not be
  /// empty.
  /// </summary>
  [NotEmpty(AllowNull = true)]
  public ICollection<EditControllerProfileInputViewModel> Controllers { get; set; }
  [NotEmpty(AllowNull = true)]
  public ICollection<EditDiskProfileInputViewModel> Disks { get; set; }

  /// <summary>
  /// Errors are attached only to Instance. For example, sending Cpu, Controllers and Instance gives
  /// two results, while sending Disks with Instance gives none.
  /// </summary>
  public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    if(Cpu is not null && Instance is not null)
    {
      yield return new ValidationResult("Field cannot be provided when 'Cpu' is provided.", new[] { nameof(Instance) });
    }

    if(Controllers is not null && Instance is not null)
    {
      yield return new ValidationResult("Field cannot be provided when 'Controllers' is provided.", new[] { nameof(Instance) });
    }
  }
}
