using System.Collections.Generic;
using AutoMapper;
using Core;
using Hal;
using Newtonsoft.Json;

namespace Predictor.Api.ViewModels.Results
{
    /// <summary>
    /// Throughput for all workloads in a system.
    /// </summary>
    public class SystemThroughputViewModel : Resource
    {
        /// <summary>
        /// Gets or sets the workloads in the system.
        /// </summary>
        public ICollection<WorkloadThroughputViewModel> Workloads { get; set; } = new List<WorkloadThroughputViewModel>();
    }

    /// <summary>
    /// Throughput for a workload in a system.
    /// </summary>
    public class WorkloadThroughputViewModel
    {
        /// <summary>
        /// Gets or sets the name of the workload.
        /// </summary>
        [Core.Attributes.Sanitize]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the total number of projections for the workload.
        /// </summary>
        public int TotalProjections { get; set; } = 0;
        /// <summary>
        /// Gets or sets the results for the workload.
        /// </summary>
        public ICollection<WorkloadStepThroughputViewModel> Projections { get; set; } = new List<WorkloadStepThroughputViewModel>();
    }
}
