/*
 * Controller edit input that adds a required Name to the single-controller fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Api.ViewModels.Profile;

public class EditControllerProfileInputViewModel : EditSingleControllerProfileInputViewModel
{
  [Required]
  public string Name { get; set; }
}
