/*
 * Groups per-workload risk data for one system as a HAL Resource; Workloads starts as an empty
 * list.
 */
using Hal;
using System.Collections.Generic;

namespace Predictor.Api.ViewModels
{
    public class SystemRiskViewModel : Resource
    {
        public ICollection<WorkloadRiskViewModel> Workloads { get; set; } = new List<WorkloadRiskViewModel>();
    }
}
