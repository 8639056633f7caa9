/*
 * CPU edit input; Definition is nullable so [Required] can reject an omitted id.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Api.ViewModels.Profile;

public class EditCpuProfileInputViewModel
{
  [Required]
  public long? Definition { get; set; }
  public DiscoveredCpuTypeViewModel DiscoveredType { get; set; }
}
