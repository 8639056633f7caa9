/*
 * Defines the parameter models that MVC binds from requests, with validation attributes whose
 * failures show up in ModelState. Each model implements the shared paging, sorting, filtering,
 * searching or time-interval interfaces that match its properties, so shared code can treat all
 * models with one capability alike.
 */
using System.ComponentModel.DataAnnotations;
using Core.Api.Controllers.Query;
using Core.Attributes;
using Shared.Api.Controllers.Query;

namespace Predictor.Api.Controllers.Query
{
    public class DemandParameters : ISortParameters, IFilterParameters
    {
        public string Sort { get; set; }
        public string Filter { get; set; }
    }

    public class GetDefaultTimePeriodParameters : IntervalSizeInputParameter
    {
        /// <summary>
        /// Nullable with Required so that a missing value fails validation; a plain long would bind
        /// to 0 and pass.
        /// </summary>
        [Required] public long? EarliestAllowedTime { get; set; }
        /// <summary>
        /// Not required; when given, it must be strictly greater than EarliestAllowedTime, whereas
        /// GetProfileParameters.EndTime may equal its StartTime.
        /// </summary>
        [GreaterThan(nameof(EarliestAllowedTime))] public long? LatestAllowedTime { get; set; }
    }

    public class GetHardwareDefinitionParameters : IPagedParameters, IFilterParameters, ISortParameters
    {
        public string Filter { get; set; }
        public string Sort { get; set; }

        /// <summary>
        /// Page defaults to 1, and both values must lie in 1..1000; PageSize stays null when the
        /// request leaves it out.
        /// </summary>
        [Core.Attributes.Range(1, 1000)] public int Page { get; set; } = 1;
        [Core.Attributes.Range(1, 1000)] public int? PageSize { get; set; }
    }

    public class GetNotesParameters : IFilterParameters, ISortParameters
    {
        public string Filter { get; set; }
        public string Sort { get; set; }
    }

    public class GetProfileParameters : ITimeIntervalParameters
    {
        [Required] public long? StartTime { get; set; }

        [Required]
        [GreaterThanEqualTo(nameof(StartTime))]
        public long? EndTime { get; set; }
    }

    public class GetSystemProfilesParameters : IPagedParameters, ISearchParameters, ISortParameters
    {
        [Core.Attributes.Range(1, 1000)] public int Page { get; set; } = 1;
        [Core.Attributes.Range(1, 1000)] public int? PageSize { get; set; }
        public string Sort { get; set; }
        public string SearchQuery { get; set; }
    }

    public class IoResultParameters : IPagedParameters, ISortParameters
    {
        [Core.Attributes.Range(1, 1000)] public int Page { get; set; } = 1;
        [Core.Attributes.Range(1, 1000)] public int? PageSize { get; set; }
        public string Sort { get; set; }
    }

    public class PredictionPlanParameters : IFilterParameters, ISortParameters
    {
        public string Filter { get; set; }
        public string Sort { get; set; }
    }

    public class WorkloadResourceParameters : IPagedParameters, ISortParameters
    {
        [Core.Attributes.Range(1, 1000)] public int Page { get; set; } = 1;
        [Core.Attributes.Range(1, 1000)] public int? PageSize { get; set; }
        public string Sort { get; set; }
    }

    public class WorkloadStepParameters
    {
        /// <summary>
        /// Only responseBreakdown is accepted, in any letter case, so ResponseBreakdown passes and
        /// any other value yields the given error message.
        /// </summary>
        [ValidValues(new[] { "responseBreakdown" },
            IgnoreCase = true,
            ErrorMessage = "Invalid value for 'Include'.  Valid values are [ResponseBreakdown].")]
        public string Include { get; set; }
    }
}
