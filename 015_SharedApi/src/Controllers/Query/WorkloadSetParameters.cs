using Core.Attributes;
using Shared.Api.Extensions;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Same time rules as WorkloadParameters. WorkloadSetListParameters derives from this type and
    /// adds Include.
    /// </summary>
    public class WorkloadSetParameters : ITimeIntervalParameters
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
