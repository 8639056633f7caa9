/*
 * System profile for physical machines that adds one CPU profile and a list of controller
 * profiles.
 */
using System.Collections.Generic;

namespace Predictor.Models.Profile
{
    public class PhysicalSystemProfile : SystemProfile
    {
        public CpuProfile Cpu { get; set; }

        public IList<ControllerProfile> Controllers { get; set; }
    }
}
