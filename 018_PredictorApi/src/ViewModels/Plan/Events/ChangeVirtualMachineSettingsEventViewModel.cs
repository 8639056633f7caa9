namespace Predictor.Api.ViewModels.Plan.Events
{
    /// <summary>
    /// Data container for ChangeVirtualMachineSettings grow plans for the REST API.
    /// </summary>
    public class ChangeVirtualMachineSettingsEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the Host System Name.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the virtual machine system Name.
        /// </summary>
        public PlanEventSystemViewModel System { get; set; }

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
    }
}
