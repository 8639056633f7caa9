using Shared.Services.Responses.Table;

namespace Shared.Services.Responses.ExecuteScript
{
    /// <summary>
    /// Table result with an added Units field. Columns and rows are inherited.
    /// </summary>
    public class MetricDataResult : TableDataResult
    {
        /// <summary>
        /// Primarily scalar results include the units value.
        /// </summary>
        public string Units { get; set; }
    }
}
