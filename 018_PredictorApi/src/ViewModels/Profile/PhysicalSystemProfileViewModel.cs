/*
 * A system profile for physical hardware that adds a CPU profile and a collection of controller
 * profiles, both marked [Embedded] for Hal output.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Hal.Attributes;

namespace Predictor.Api.ViewModels.Profile;

[SuppressMessage("MedallionTopologicalSort", "MA0100", Justification = "Determines the order the properties are sorted.")]
public class PhysicalSystemProfileViewModel : SystemProfileViewModel
{
  [Embedded]
  public CpuProfileViewModel Cpu { get; set; }
  [Embedded]
  public ICollection<ControllerProfileViewModel> Controllers { get; set; }
}
