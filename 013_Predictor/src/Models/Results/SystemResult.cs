/*
 * Results for one system, by name and id: CPU results plus lists of workload and IO results, both
 * starting empty.
 */
using System.Collections.Generic;

namespace Predictor.Models.Results
{
    public class SystemResult
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public CpuResult CpuResults { get; set; }

        public IList<WorkloadResult> WorkloadResults { get; set; } = new List<WorkloadResult>();

        public IList<IoResult> IoResults { get; set; } = new List<IoResult>();
    }
}
