using Core.Attributes;
using Hal;
using System.ComponentModel.DataAnnotations;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// During model validation, ValidValues checks Include against "status".
    /// </summary>
    public class DataSourceParameters
    {
        /// <summary>
        /// Additional fields to include with the response. Currently only supports value of "status".
        /// </summary>
        [ValidValues("status")]
        public string Include { get; set; }
    }
}
