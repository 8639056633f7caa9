/*
 * Plain settable holder implementing ISystem for a plan system's identity, platform, hosts and
 * workload set, with no logic or checks.
 */
using System.Collections.Generic;
using Shared.Models;

namespace Predictor.Services.Solve
{
    public class SolveModelContextPlanSystem : ISystem
    {
        public IList<string> Hosts { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public SystemType Type { get; set; }
        public string Platform { get; set; }
        public WorkloadSet WorkloadSet { get; set; }
    }
}
