/*
 * Describes one CPU step as a step number holding named workloads, each with a decimal busy value.
 */
using System.Collections.Generic;
using Core.Attributes;

namespace Predictor.Api.ViewModels
{
    public class CpuStepViewModel
    {
        public int Step { get; set; }

        /// <summary>
        /// Starts as an empty list, so entries can be added straight away.
        /// </summary>
        public ICollection<CpuStepWorkloadViewModel> Workloads { get; set; } =
            new List<CpuStepWorkloadViewModel>();
    }

    public class CpuStepWorkloadViewModel
    {
        [Sanitize]
        public string Name { get; set; }

        public decimal Busy { get; set; }
    }
}
