/*
 * A Hal Resource for one disk profile, holding its name, server count, base disk definition and
 * discovered disk type.
 */
using System.Diagnostics.CodeAnalysis;
using Core.Attributes;
using Hal;
using Hal.Attributes;
using Predictor.Api.ViewModels.Hardware;

namespace Predictor.Api.ViewModels.Profile;

[SuppressMessage("MedallionTopologicalSort", "MA0100", Justification = "Determines the order the properties are sorted.")]
public class DiskProfileViewModel : Resource
{
  [Sanitize]
  public string Name { get; set; }
  /// <summary>
  /// A new instance starts at 1, the same default the edit inputs use.
  /// </summary>
  public int Servers { get; set; } = 1;
  public BaseDiskDefinitionViewModel Definition { get; set; }
  public DiscoveredDiskTypeViewModel DiscoveredType { get; set; }
}
