/*
 * Fields for editing one controller profile: a required definition id, a server count and an
 * optional discovered type.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Predictor.Api.ViewModels.Profile;

[SuppressMessage("MedallionTopologicalSort", "MA0100", Justification = "Determines the order the properties are sorted.")]
public class EditSingleControllerProfileInputViewModel
{
  [Required]
  public long? Definition { get; set; }
  /// <summary>
  /// Zero or a negative count fails validation, and an omitted value keeps 1.
  /// </summary>
  [Range(1, int.MaxValue)]
  public int Servers { get; set; } = 1;
  public DiscoveredControllerTypeViewModel DiscoveredType { get; set; }
}
