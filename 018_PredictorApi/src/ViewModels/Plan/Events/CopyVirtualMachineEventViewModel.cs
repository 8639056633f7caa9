namespace Predictor.Api.ViewModels.Plan.Events
{
    /// <summary>
    /// Data container for CopyVirtualMachine events for the REST API.
    /// </summary>
    public class CopyVirtualMachineEventViewModel : PlanEventViewModel, ICreateSystemsPlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the Host System Name.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the Virtual Machine Name.
        /// </summary>
        public string VirtualMachine { get; set; }

        /// <summary>
        /// Gets or sets the name prefix.
        /// </summary>
        public string NamePrefix { get; set; }

        /// <summary>
        /// Gets or sets the NumberOfCopies.
        /// </summary>
        public int NumberOfCopies { get; set; }
    }
}
