using Core.Attributes;
using Shared.Api.Extensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Same time rules as GetMetricDataParameters but without IntervalSize. Back (0 to 86400
    /// seconds) excludes both times, and without Back both times are required.
    /// </summary>
    public class GetResourcesParameters : IIntervalParameters, ITimeIntervalParameters, IBackIntervalParameters
    {
        ///<summary>  
        /// The minimum start date and time of the data to retrieve. (See Time Format section for usage)
        ///</summary>
        [RequiredUnlessPropertySet("Back")]
        public long? StartTime { get; set; }

        ///<summary>  
        /// The maximum start date and time of the data to retrieve. (See Time Format section for usage)
        ///</summary>
        [RequiredUnlessPropertySet("Back")]
        [GreaterThanEqualTo(nameof(StartTime))]
        public long? EndTime { get; set; }

        ///<summary>
        /// Seconds to go back from now if 'StartTime' is not specified.  Optional; do not use with 'StartTime' or 'EndTime'.
        ///</summary>
        [NotWith(nameof(StartTime), nameof(EndTime))]
        [System.ComponentModel.DataAnnotations.Range(0, 24 * 60 * 60)]
        public int? Back { get; set; }
    }
}
