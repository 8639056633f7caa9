/*
 * Holds a system's state while a plan is solved: identity copied from an ISystem, plus hardware
 * profiles, workloads, hosts and links to other systems. The public constructor copies the shared
 * ISystem fields. It copies the extra fields only when the source also implements
 * IMetricsApiSystem or IExtendedSystem; otherwise those fields keep their defaults. The protected
 * constructor leaves everything unset for subclasses.
 */
using Predictor.Models.Profile;
using Shared.Models;
using System;
using System.Collections.Generic;

namespace Predictor.Services.Solve
{
    public class SolveModelContextSystem : IMetricsApiSystem, IExtendedSystem
    {
        protected SolveModelContextSystem()
        {
        }
        
        /// <summary>
        /// Throws ArgumentNullException on a null system. Hosts, WorkloadSet, profiles and
        /// relations are not copied here and start out null.
        /// </summary>
        public SolveModelContextSystem(ISystem system)
        {
            if (system == null)
                throw new ArgumentNullException(nameof(system));

            Id = system.Id;
            Name = system.Name;
            Type = system.Type;
            Platform = system.Platform;
            // Stays null when the source does not implement IMetricsApiSystem.
            SecondaryId = (system as IMetricsApiSystem)?.SecondaryId;

            // Without IExtendedSystem, both support flags stay false and VirtualTypes stays null.
            if (system is IExtendedSystem extendedSystem)
            {
                CapacityPlansSupported = extendedSystem.CapacityPlansSupported;
                PerformanceMonitorSupported = extendedSystem.PerformanceMonitorSupported;
                VirtualTypes = extendedSystem.VirtualTypes;
            }
        }

        public bool IsNewSystem { get; set; }
        public IList<string> Hosts { get; set; }
        public string Id { get; set; }
        public string SecondaryId { get; set; }
        public string Name { get; set; }
        public SystemType Type { get; set; }
        public string Platform { get; set; }
        public bool CapacityPlansSupported { get; set; }
        public bool PerformanceMonitorSupported { get; set; }
        public string ModelInput { get; set; }
        public IList<string> VirtualTypes { get; set; }
        public WorkloadSet WorkloadSet { get; set; }
        public CpuProfile Cpu { get; set; }
        public InstanceProfile Instance { get; set; }
        public bool AutoSize { get; set; }

        /// <summary>
        /// These dictionaries of profiles, keyed by string, are never created by this class, so
        /// callers must assign them before use.
        /// </summary>
        public IDictionary<string, ControllerProfile> Controllers { get; set; }
        public IDictionary<string, DiskProfile> Disks { get; set; }
        /// <summary>
        /// Points to another context system; nothing in this class sets it, so it is null unless a
        /// caller assigns it.
        /// </summary>
        public SolveModelContextSystem SourceSystem { get; set; }

        /// <summary>
        /// Relations that RemoveSystemEvent checks before a system is removed. Nothing in the
        /// solver fills them yet, so they stay null.
        /// </summary>
        public IList<HostedWorkloadSet> HostedWorkloadSets { get; set; }
        public IList<ISystem> ChildSystems { get; set; }
        public IList<ISystem> CoupledSystems { get; set; }
        public IList<BackupEvent> Backups { get; set; }

        public class HostedWorkloadSet
        {
            public IList<ISystem> Systems { get; set; }
        }

        public class BackupEvent
        {
            public IList<Backup> Backups { get; set; }
        }

        public class Backup
        {
            public string System { get; set; }
        }
    }
}
