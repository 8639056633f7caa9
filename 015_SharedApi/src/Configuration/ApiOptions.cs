namespace Shared.Api.Configuration
{
    /// <summary>
    /// IntervalSizeInputParameter reads this through IOptionsSnapshot, which is resolved per
    /// request.
    /// </summary>
    public class ApiOptions
    {
        /// <summary>
        /// Default number of items returned per page.
        /// </summary>
        public int PageSize { get; set; } = 10;

        /// <summary>
        /// Whether a requested interval size is checked against the known point sizes.
        /// </summary>
        public bool ValidateIntervalSize { get; set; } = true;
    }
}
