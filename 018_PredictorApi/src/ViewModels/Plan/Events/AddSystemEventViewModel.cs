namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.ComponentModel.DataAnnotations;

    using Predictor.Models;
    using Predictor.Models.Events;
    using Predictor.Models.Hardware;
    using Predictor.Models.Plan;
    using Predictor.Models.Plan.Events;

    /// <summary>
    /// Data container for AddSystems to plans for the REST API.
    /// </summary>
    public class AddSystemEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Gets or sets the cpu.
        /// </summary>
        public long? Cpu { get; set; }

        /// <summary>
        /// Gets or sets the instance cpu.
        /// </summary>
        public long? Instance { get; set; }

        /// <summary>
        /// Gets or sets the disk.
        /// </summary>
        public long? Disk { get; set; }

        /// <summary>
        /// Gets or sets the disk count.
        /// </summary>
        public int DiskCount { get; set; }

        /// <summary>
        /// Gets or sets the Controller.
        /// </summary>
        public long? Controller { get; set; }

        /// <summary>
        /// Gets or sets the Controller count.
        /// </summary>
        public int ControllerCount { get; set; }

        /// <summary>
        /// Gets or sets the event type.
        /// </summary>
        public AddSystemEventType AddSystemType { get; set; }

        /// <summary>
        /// Gets or sets whether the information from the source system should be used to size the destination.
        /// </summary>
        public bool AutoSize { get; set; }
    }
}
