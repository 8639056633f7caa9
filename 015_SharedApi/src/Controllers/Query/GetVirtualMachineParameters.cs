using Core.Attributes;
using Shared.Api.Extensions;
using System.ComponentModel.DataAnnotations;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// There is no Back alternative, so both times are always required. EndTime is checked against
    /// StartTime by GreaterThanEqualTo.
    /// </summary>
    public class GetVirtualMachineParameters : ITimeIntervalParameters
    {
        /// <summary>
        /// The minimum start date and time of the data to retrieve. (See Time Format section for usage)
        /// </summary>
        [Required]
        public long? StartTime { get; set; }

        /// <summary>
        /// The maximum start date and time of the data to retrieve. (See Time Format section for usage)
        /// </summary>
        [Required]
        [GreaterThanEqualTo(nameof(StartTime))]
        public long? EndTime { get; set; }
    }
}
