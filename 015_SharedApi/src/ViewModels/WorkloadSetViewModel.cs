/*
 * HAL resource for a named workload set; its workloads are marked embedded and the list starts
 * null.
 */
using Hal;
using Hal.Attributes;
using Core.Attributes;
using System.Collections.Generic;

namespace Shared.Api.ViewModels
{
    public class WorkloadSetViewModel : Resource
    {
        [Sanitize]
        public string Name { get; set; }

        [Embedded]
        public ICollection<WorkloadViewModel> Workloads { get; set; }
    }
}
