namespace Predictor.Api.ViewModels.Hardware
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Data Object representing a controller definition.
    /// </summary>
    public class ControllerDefinitionViewModel : HardwareDefinitionViewModel
    {
        /// <summary>
        /// Gets or sets the controller overhead.
        /// </summary>
        public decimal Overhead { get; set; }

        /// <summary>
        /// Gets or sets the transfer rate of the controller in MB/s.
        /// </summary>
        public decimal TransferRate { get; set; }
    }
}
