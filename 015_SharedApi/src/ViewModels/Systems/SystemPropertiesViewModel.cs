/*
 * HAL resource listing a system's name/value properties, filled by SystemModelFactory.
 */
using Hal;
using System.Collections.Generic;

namespace Shared.Api.ViewModels.Systems
{
    public class SystemPropertiesViewModel : Resource
    {
        public ICollection<SystemPropertyViewModel> Properties { get; set; }
    }
}
