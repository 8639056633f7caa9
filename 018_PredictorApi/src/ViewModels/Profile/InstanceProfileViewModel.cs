/*
 * A Hal Resource for one instance profile, holding its instance definition and discovered instance
 * type; InstanceProfileMapperProfile ignores Links.
 */
using System.Diagnostics.CodeAnalysis;
using Hal;
using Hal.Attributes;
using Predictor.Api.ViewModels.Hardware;

namespace Predictor.Api.ViewModels.Profile;

[SuppressMessage("MedallionTopologicalSort", "MA0100", Justification = "Determines the order the properties are sorted.")]
public class InstanceProfileViewModel : Resource
{
  public InstanceDefinitionViewModel Definition { get; set; }
  public DiscoveredInstanceTypeViewModel DiscoveredType { get; set; }
}
