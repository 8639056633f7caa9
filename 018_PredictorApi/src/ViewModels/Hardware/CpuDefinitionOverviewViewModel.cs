namespace Predictor.Api.ViewModels.Hardware
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Data Object representing a cpu definition.
    /// </summary>
    public class CpuDefinitionOverviewViewModel : HardwareDefinitionViewModel
    {
        /// <summary>
        /// Gets or sets the total number of cores/threads supported by this cpu.
        /// </summary>
        public int TotalCores { get; set; }

        /// <summary>
        /// Gets or sets the number thread per core supported by this cpu.
        /// </summary>
        public int ThreadsPerCore { get; set; }

        /// <summary>
        /// Gets or sets the relative performance.
        /// </summary>
        public decimal RelativePerformance { get; set; }

        /// <summary>
        /// Gets or sets the clock speed.
        /// </summary>
        public int MHz { get; set; }
    }
}
