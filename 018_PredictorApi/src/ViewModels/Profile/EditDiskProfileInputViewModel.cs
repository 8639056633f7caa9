/*
 * Disk edit input that adds a required Name to the single-disk fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Api.ViewModels.Profile;

public class EditDiskProfileInputViewModel : EditSingleDiskProfileInputViewModel
{
  [Required]
  public string Name { get; set; }
}
