/*
 * Sends PredictionModel both ways through PredictionModelConverter, which therefore implements
 * ITypeConverter for each direction, so member-by-name mapping is skipped.
 */
using AutoMapper;
using Predictor.EntityFramework.Mappers.Converters;

namespace Predictor.EntityFramework.Mappers;

public class PredictionModelMapperProfile : Profile
{
    public PredictionModelMapperProfile()
    {
        CreateMap<Models.PredictionModel, Entities.PredictionModel>()
            .ConvertUsing<PredictionModelConverter>();

        CreateMap<Entities.PredictionModel, Models.PredictionModel>()
            .ConvertUsing<PredictionModelConverter>();
    }
}
