/*
 * Converts a domain prediction plan to its database entity and back using AutoMapper. The forward
 * map splits the Created and Modified audits into separate by/at columns and leaves the serialized
 * columns and Jobs unmapped, while the reverse map rebuilds the audits and collects job ids.
 */
using Core.Models;
using Predictor.EntityFramework.Entities.Plan;
using Predictor.Models.Plan;

namespace Predictor.EntityFramework.Mappers.Plan;

public class PredictionPlanMapperProfile :
    AutoMapper.Profile
{
    public PredictionPlanMapperProfile()
    {
        // When Created or Modified is null, its PreCondition skips those columns, leaving them as
        // they were. In reverse, both audits are always constructed, and JobIds drops jobs with a
        // null JobId, so ids 3, null, 7 become 3, 7.
        CreateMap<Models.Plan.PredictionPlan, Entities.Plan.PredictionPlan>()
            .ForMember(x => x.SerializedEvents, opt => opt.Ignore())
            .ForMember(x => x.SerializedSteps, opt => opt.Ignore())
            .ForMember(x => x.SerializedSystems, opt => opt.Ignore())
            .ForMember(x => x.SerializedBaselineSystems, opt => opt.Ignore())
            .ForMember(x => x.CreatedBy, opt => { opt.PreCondition(src => src.Created != null); opt.MapFrom(src => src.Created.By); })
            .ForMember(x => x.CreatedAt, opt => { opt.PreCondition(src => src.Created != null); opt.MapFrom(src => src.Created.Date); })
            .ForMember(x => x.ModifiedBy, opt => { opt.PreCondition(src => src.Modified != null); opt.MapFrom(src => src.Modified.By); })
            .ForMember(x => x.ModifiedAt, opt => { opt.PreCondition(src => src.Modified != null); opt.MapFrom(src => src.Modified.Date); })
            .ForMember(x => x.Jobs, opt => opt.Ignore())
            .ReverseMap()
            .ForMember(x => x.JobIds, opt => opt.MapFrom(src => src.Jobs.Select(p => p.JobId).Where(p => p.HasValue)))
            .ForMember(x => x.Created, opt => opt.MapFrom(src => new Audit { By = src.CreatedBy, Date = src.CreatedAt }))
            .ForMember(x => x.Modified, opt => opt.MapFrom(src => new Audit { By = src.ModifiedBy, Date = src.ModifiedAt }))
            ;
    }
}
