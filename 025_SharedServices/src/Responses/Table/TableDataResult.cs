using System.Collections.Generic;
using Newtonsoft.Json;
using Shared.Services.Responses.ExecuteScript;

namespace Shared.Services.Responses.Table
{
    /// <summary>
    /// Represents the resulting data retrieved using the executescript service.
    /// </summary>
    public class TableDataResult : ExecuteScriptResult
    {
        /// <summary>
        /// Metadata for the columns found within the result.  Index in this collection
        /// pair with the column values in the Rows property.
        /// </summary>
        [JsonProperty("cols")]
        public IList<Column> Columns { get; set; } = new List<Column>();

        /// <summary>
        /// A collection of rows each of which represents a row of the specified columns.
        /// </summary>
        public IList<IList<object>> Rows { get; set; } = new List<IList<object>>();
    }
}
