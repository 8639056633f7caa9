using System.Collections.Generic;
using AutoMapper;
using Predictor.EntityFramework.Mappers.Converters;

namespace Predictor.EntityFramework.Mappers.Results
{
    /// <summary>
    /// One model CpuResult stands for a collection of CPU result entities. CpuResultConverter
    /// handles both directions.
    /// </summary>
    public class CpuResultMapperProfile : Profile
    {
        /// <summary>
        /// Id and SystemResultId are ignored, so the model never overwrites entity keys or the link
        /// to its system result.
        /// </summary>
        public CpuResultMapperProfile()
        {
            //map from CPU result to CPU result entity
            CreateMap<Models.Results.CpuResult, Entities.Results.CpuResult>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.SystemResultId, opt => opt.Ignore())
                .ReverseMap();

            //map from CPU result to ICollection<CpuResult(entity)>
            CreateMap<Models.Results.CpuResult, ICollection<Entities.Results.CpuResult>>()
                .ConvertUsing<CpuResultConverter>();

            //reverse map - map from ICollection<CpuResult(entity)> to CPU result
            CreateMap<ICollection<Entities.Results.CpuResult>, Models.Results.CpuResult>()
                .ConvertUsing<CpuResultConverter>();
        }
    }

    public class IoResultMapperProfile : Profile
    {
        public IoResultMapperProfile()
        {
            //map from IO result to IO result entity
            CreateMap<Models.Results.IoResult, Entities.Results.IoResult>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.SystemResultId, opt => opt.Ignore())
                .ReverseMap();
        }
    }

    /// <summary>
    /// ResultId and Id are ignored, so saving a note never takes its keys from the model.
    /// </summary>
    public class NoteMapperProfile : Profile
    {
        public NoteMapperProfile()
        {
            //map from Note to entitiy Note
            CreateMap<Models.Results.Note, Entities.Results.Note>()
                .ForMember(x => x.ResultId, opt => opt.Ignore())
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ReverseMap();
        }
    }
}
