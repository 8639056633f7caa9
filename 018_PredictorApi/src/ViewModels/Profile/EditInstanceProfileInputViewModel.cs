/*
 * Instance edit input; Definition is nullable so [Required] can reject an omitted id.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Api.ViewModels.Profile;

public class EditInstanceProfileInputViewModel
{
  [Required]
  public long? Definition { get; set; }
  public DiscoveredInstanceTypeViewModel DiscoveredType { get; set; }
}
