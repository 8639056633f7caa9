using Core.Attributes;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// During model validation, ValidValues checks Include against "workloads". An empty value
    /// leaves workloads out of the list.
    /// </summary>
    public class WorkloadSetListParameters : WorkloadSetParameters
    {
        /// <summary>
        /// Additional fields to include with the response. Currently only supports value of 'workloads'.
        /// </summary>
        [ValidValues("workloads")]
        public string Include { get; set; }
    }
}
