namespace Predictor.Api.ViewModels.Hardware
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Data Object representing a disk definition.
    /// </summary>
    public abstract class BaseDiskDefinitionViewModel : HardwareDefinitionViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the disk is rotational.
        /// </summary>
        public abstract bool Rotational { get; }

        /// <summary>
        /// Gets or sets the disk seek time.
        /// </summary>
        public decimal SeekTime { get; set; }

        /// <summary>
        /// Gets or sets the transfer rate of the disk in MB/s.
        /// </summary>
        public decimal TransferRate { get; set; }
   }
}
