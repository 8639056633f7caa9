namespace Shared.Services.Responses.Table
{
    /// <summary>
    /// Represents metadata about a result column.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// The name of the column.  May map to metric name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The type of data being returned by the Metric for this Column.
        /// </summary>
        public string Type { get; set; }
    }
}
