/*
 * Int-keyed results for one system within a prediction result, grouping workload, CPU and IO
 * results. The system is linked by SystemId and the prediction result by PredictionResultId. All
 * three collections start empty, not null.
 */
using Shared.EntityFramework.Entities;
using Core.EntityFramework.Entities;
using System.Collections.Generic;

namespace Predictor.EntityFramework.Entities.Results
{
    public class SystemResult : GenericEntity<int>
    {
        public string SystemId { get; set; }
        public virtual BaseSystem System { get; set; }

        public ICollection<WorkloadResult> WorkloadResults { get; set; } = new List<WorkloadResult>();
        public ICollection<CpuResult> CpuResults { get; set; } = new List<CpuResult>();
        public ICollection<IoResult> IoResults { get; set; } = new List<IoResult>();

        public int PredictionResultId { get; set; }
    }
}
