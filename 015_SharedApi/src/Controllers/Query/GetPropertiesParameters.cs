using Core.Attributes;
using Shared.Api.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// This type has only a starting point: StartTime or Back (0 to 86400 seconds), never both, and
    /// no EndTime. Range here is the DataAnnotations attribute.
    /// </summary>
    public class GetPropertiesParameters
    {
        /// <summary>
        /// The minimum start date and time of the data to retrieve. Note, required if back/backSeconds is not set. Do not use with backSeconds.
        /// </summary>
        [RequiredUnlessPropertySet(nameof(Back))]
        public long? StartTime { get; set; }

        /// <summary>
        /// Seconds to go back from now if start time is not specified. Optional; do not use with start time.
        /// </summary>

        [NotWith(nameof(StartTime))]
        [System.ComponentModel.DataAnnotations.Range(0, 24 * 60 * 60)]
        public int? Back { get; set; }
    }
}
