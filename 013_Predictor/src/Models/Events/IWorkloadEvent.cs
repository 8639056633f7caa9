/*
 * Exposes a settable list of the workload names an event applies to.
 */
using System.Collections.Generic;

namespace Predictor.Models.Events
{
    public interface IWorkloadEvent
    {
        IList<string> Workloads { get; set; }
    }
}
