/*
 * Adds type, platform, feature flags and virtual types to BaseSystemViewModel; SystemModelFactory
 * fills it through AutoMapper, then replaces its Links.
 */
using Shared.Models;
using System.Collections.Generic;

namespace Shared.Api.ViewModels.Systems
{
    public class SystemViewModel : BaseSystemViewModel
    {
        public string MetricsId { get; set; }

        public SystemType Type { get; set; }

        public string Platform { get; set; }

        public bool CapacityPlansSupported { get; set; }

        public bool PerformanceMonitorSupported { get; set; }

        public ICollection<string> VirtualTypes { get; set; }
    }
}
