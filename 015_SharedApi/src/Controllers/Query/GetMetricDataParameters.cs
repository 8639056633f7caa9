using Core.Attributes;
using Shared.Api.Configuration;
using Shared.Api.Extensions;
using Shared.Services;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Either Back alone, from 0 to 24 * 60 * 60 = 86400 seconds, or StartTime with EndTime checked
    /// by GreaterThanEqualTo. IntervalSize and its point-size check come from the base class.
    /// </summary>
    public class GetMetricDataParameters : IntervalSizeInputParameter, IIntervalParameters, ITimeIntervalParameters, IBackIntervalParameters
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
        [Core.Attributes.Range(0, 24 * 60 * 60)]
        public int? Back { get; set; }
    }
}
