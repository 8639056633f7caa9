namespace Shared.Api.ViewModels.Metrics
{
    /// <summary>
    /// One timestamped sample. Using decimal avoids binary floating-point rounding of the value.
    /// </summary>
    public class MetricDataValueViewModel : IMetricDataValueViewModel
    {
        /// <summary>
        /// Collection timestamp of the data data in Unix time.
        /// </summary>
        public long Date { get; set; }

        /// <summary>
        /// Value of the metric.
        /// </summary>
        public decimal Value { get; set; }
    }
}
