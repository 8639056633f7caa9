/*
 * Converts metric domain models into API view models: calendars become HAL collections of
 * Unix-millisecond timestamps, time intervals map onto start/end view fields, and any
 * DateTimeOffset mapped to long becomes Unix milliseconds.
 */
namespace Metrics.Api.ViewModels.Metrics
{
    using System.Linq;

    /// <summary>
    /// Mapper configuration for metrics view models.
    /// </summary>
    public class MetricsMapperProfile : AutoMapper.Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetricsMapperProfile"/> class.
        /// </summary>
        public MetricsMapperProfile()
        {
            // The view model has no parameterless constructor, so ConstructUsing builds it from
            // each value's Date; Id copies the source Name, and Links is left unmapped.
            CreateMap<global::Metrics.Models.HighResolutionCalendar, HighResolutionCalendarViewModel>()
                .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Name))
                .ForMember(x => x.Links, opt => opt.Ignore())
                .ConstructUsing(src => new HighResolutionCalendarViewModel(src.Values.Select(x => x.Date.ToUnixTimeMilliseconds())));
            CreateMap<Shared.Services.Constraints.TimeInterval, Shared.Api.ViewModels.Metrics.IntervalViewModel>()
                .ForMember(x => x.Start, opt => opt.MapFrom(src => src.StartTime))
                .ForMember(x => x.End, opt => opt.MapFrom(src => src.EndTime));
            // For example, 1970-01-01T00:00:01Z becomes 1000.
            CreateMap<System.DateTimeOffset, long>().ConvertUsing((src, dst) => src.ToUnixTimeMilliseconds());
        }
    }
}
