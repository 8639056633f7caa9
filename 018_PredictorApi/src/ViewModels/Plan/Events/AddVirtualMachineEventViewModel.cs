namespace Predictor.Api.ViewModels.Plan.Events
{
    using Predictor.Models;
    using Predictor.Models.Plan.Events;

    /// <summary>
    /// Data container for AddVirtualMachine to grow plans for the REST API.
    /// </summary>
    public class AddVirtualMachineEventViewModel : PlanEventViewModel, ICreateSystemsPlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the Host System Name.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the NamePrefix.
        /// </summary>
        public string NamePrefix { get; set; }

        /// <summary>
        /// Gets or sets the Cpu count.
        /// </summary>
        public int CpuCount { get; set; }

        /// <summary>
        /// Gets or sets the Cpu reservation.
        /// </summary>
        public int CpuReservation { get; set; }

        /// <summary>
        /// Gets or sets the Cpu limit.
        /// </summary>
        public int CpuLimit { get; set; }

        /// <summary>
        /// Gets or sets the Cpu share.
        /// </summary>
        public int CpuShares { get; set; }

        /// <summary>
        /// Gets or sets the number of copies.
        /// </summary>
        public int NumberOfCopies { get; set; }

        /// <summary>
        /// Gets or sets the virtual machine activity level.
        /// </summary>
        public ActivityLevel Activity { get; set; }
    }
}
