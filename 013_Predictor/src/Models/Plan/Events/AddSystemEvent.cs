/*
 * Plan event that adds one system, giving its name and platform, optional CPU, instance, disk and
 * controller choices, an add type, an AutoSize flag, and the resulting NewSystem.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Plan.Events
{
    public class AddSystemEvent : PlanEvent
    {
        public string SystemName { get; set; }

        public string Platform { get; set; }

        public long? Cpu { get; set; }

        public long? Instance { get; set; }

        /// <summary>
        /// Disk and controller counts start at 1, while the disk and controller choices stay null
        /// until set.
        /// </summary>
        public int DiskCount { get; set; } = 1;

        public long? Disk { get; set; }

        public int ControllerCount { get; set; } = 1;

        public long? Controller { get; set; }

        public AddSystemEventType AddSystemType { get; set; }

        public IPlanEventSystem NewSystem { get; set; }

        public bool AutoSize { get; set; }
    }
}
