/*
 * Int-keyed profile of one system, found by system id, gathering its CPU and instance profiles and
 * its controller and disk profile collections. LastModified defaults to the UTC time the object is
 * created, not the time it is saved.
 */
using Shared.EntityFramework.Entities;
using Core.EntityFramework.Entities;
using System;
using System.Collections.Generic;

namespace Predictor.EntityFramework.Entities.Profile
{
    public class SystemProfile : GenericEntity<int>
    {
        public string SystemId { get; set; }
        public virtual Shared.EntityFramework.Entities.System System { get; set; }

        public virtual SystemCpuProfile CpuProfile { get; set; }

        public virtual SystemInstanceProfile InstanceProfile { get; set; }

        public ICollection<SystemControllerProfile> ControllerProfiles { get; set; }

        public ICollection<SystemDiskProfile> DiskProfiles { get; set; }

        public DateTimeOffset? LastModified { get; set; } = DateTimeOffset.UtcNow;
    }
}
