using Core.Attributes;
using Shared.Api.Extensions;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Both times are required and there is no Back alternative. If the GreaterThanEqualTo check on
    /// EndTime fails, the controllers see an invalid ModelState and return a 400.
    /// </summary>
    public class WorkloadParameters : ITimeIntervalParameters
    {
        /// <summary>
        /// The minimum start date and time of the data to retrieve. (See Time Format section for usage)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public long? StartTime { get; set; }

        /// <summary>
        /// The maximum start date and time of the data to retrieve. (See Time Format section for usage)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [GreaterThanEqualTo(nameof(StartTime))]
        public long? EndTime { get; set; }
    }
}
