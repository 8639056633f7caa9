/*
 * Converts a system result between its model and database entity both ways. Toward the entity, the
 * model's Id fills SystemId and the System navigation comes from SystemConverter; back, SystemId
 * fills Id and System supplies Name.
 */
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Entities.Results;
using Predictor.EntityFramework.Mappers.Converters;
using Predictor.Extensions;
using Shared.EntityFramework.Entities;

namespace Predictor.EntityFramework.Mappers.Results
{
    public class SystemResultMapperProfile : AutoMapper.Profile
    {
        public SystemResultMapperProfile()
        {
            CreateMap<Models.Results.SystemResult, EntityFramework.Entities.Results.SystemResult>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.SystemId, opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.System, opt =>
                {
                    // A non-empty Id fills only SystemId; a null or empty Id builds the System
                    // entity from this same model instead.
                    opt.Condition(src => string.IsNullOrEmpty(src.Id));
                    opt.MapFrom((src, dst, dstMbr, cxt) => cxt.Mapper.Map<EntityFramework.Entities.PredictionPlanSystem>(src));
                })
                .ForMember(x => x.PredictionResultId, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(x => x.Id, opt => opt.MapFrom(src => src.SystemId))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.System.Name))
                .ForMember(x => x.Name, opt =>
                {
                    // Skips Name when System is null, so src.System.Name is never read in that
                    // case.
                    opt.Condition(src => src.System is not null);
                })
                ;
            CreateMap<Models.Results.SystemResult, EntityFramework.Entities.PredictionPlanSystem>().ConvertUsing<SystemConverter>();

        }
    }
}
