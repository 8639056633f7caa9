/*
 * Concrete system entity that adds Created and LastModified, both starting at the current UTC
 * time, plus its job data.
 */
using System;

namespace Shared.EntityFramework.Entities
{
    public class System : BaseSystem
    {
        public DateTimeOffset Created { get; set; } = DateTimeOffset.UtcNow;
        public DateTimeOffset LastModified { get; set; } = DateTimeOffset.UtcNow;
        public virtual global::System.Collections.Generic.ICollection<JobSystemData> JobSystemDatas { get; set; }
    }
}
