/*
 * A Hal Resource for one CPU profile, holding its hardware definition and discovered CPU type;
 * CpuProfileMapperProfile fills it and ignores Links.
 */
using System.Diagnostics.CodeAnalysis;
using Hal;
using Hal.Attributes;
using Predictor.Api.ViewModels.Hardware;

namespace Predictor.Api.ViewModels.Profile;

[SuppressMessage("MedallionTopologicalSort", "MA0100", Justification = "Determines the order the properties are sorted.")]
public class CpuProfileViewModel : Resource
{
  public CpuDefinitionViewModel Definition { get; set; }
  public DiscoveredCpuTypeViewModel DiscoveredType { get; set; }
}
