/*
 * Abstract base for full system profiles, adding disk profiles that are marked to be embedded in
 * the HAL output.
 */
using System.Collections.Generic;
using Hal.Attributes;

namespace Predictor.Api.ViewModels.Profile
{
    public abstract class SystemProfileViewModel : SystemProfileOverviewViewModel
    {
        [EmbeddedAttribute]
        public ICollection<DiskProfileViewModel> Disks { get; set; }
    }
}
