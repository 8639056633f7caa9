/*
 * Long-keyed entity grouping a system, a start and end time and a workload set. Its model input
 * text lives in SystemModelInput, which links back to it by KeyId.
 */
using Shared.EntityFramework.Entities;
using Core.EntityFramework.Entities;
using System;

namespace Predictor.EntityFramework.Entities
{
    public class PredictionSystemKey : GenericEntity<long>
    {
        public virtual Shared.EntityFramework.Entities.System System { get; set; }
        public string SystemId { get; set; }

        /// <summary>
        /// Both times default to the UTC time at creation, so a window that is never set is empty.
        /// </summary>
        public DateTimeOffset StartTime { get; set; } = DateTimeOffset.UtcNow;
        public DateTimeOffset EndTime { get; set; } = DateTimeOffset.UtcNow;

        public string WorkloadSet { get; set; }

        public virtual SystemModelInput ModelInput { get; set; }
    }

    public class SystemModelInput
    {
        public long KeyId { get; set; }
        public virtual PredictionSystemKey Key { get; set; }

        public string ModelInput { get; set; }
    }
}
