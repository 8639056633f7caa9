/*
 * Maps a workload result between its model and entity in both directions, matching members by name
 * except for the renamed pairs Projections/Steps and TotalProjections/TotalSteps.
 */
using Predictor.EntityFramework.Entities.Results;
using Predictor.EntityFramework.Entities.Results.Workload;
using Predictor.Extensions;
using Predictor.Models.Results.Workload;

namespace Predictor.EntityFramework.Mappers.Results
{
    public class WorkloadResultMapperProfile : AutoMapper.Profile
    {
        public WorkloadResultMapperProfile()
        {
            CreateMap<Models.Results.WorkloadResult, EntityFramework.Entities.Results.WorkloadResult>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.SystemResultId, opt => opt.Ignore())

                .ForMember(x => x.Steps, opt =>
                {
                    opt.MapFrom(src => src.Projections);
                })
                .ForMember(x => x.TotalSteps, opt =>
                {
                    opt.MapFrom(src => src.TotalProjections);
                })
                .ReverseMap()
                .ForMember(x => x.Projections, opt =>
                {
                    opt.MapFrom(src => src.Steps);
                })
                .ForMember(x => x.TotalProjections, opt =>
                {
                    opt.MapFrom(src => src.TotalSteps);
                })
            ;


        }
    }
}
