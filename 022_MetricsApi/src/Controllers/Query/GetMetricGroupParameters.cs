/*
 * Query parameters for metric group requests; Include accepts only "Metrics", compared
 * case-insensitively.
 */
using Core.Attributes;
using Metrics.Api.Constants;

namespace Metrics.Api.Controllers.Query
{
    public class GetMetricGroupParameters
    {
        [ValidValues(new string[] {"Metrics"}, IgnoreCase = true, ErrorMessage = "Invalid value for 'Include'.  Valid values are [Metrics].")]
        public string Include { get; set; }
    }
}
