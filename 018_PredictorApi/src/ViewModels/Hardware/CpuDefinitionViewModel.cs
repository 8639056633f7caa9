namespace Predictor.Api.ViewModels.Hardware
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Data Object representing a cpu definition.
    /// </summary>
    public class CpuDefinitionViewModel : CpuDefinitionOverviewViewModel
    {
        /// <summary>
        /// Gets or sets the cpu speedup factors for how many cores are being used.
        /// </summary>
        public ICollection<decimal> SpeedupFactors { get; set; }
    }
}
