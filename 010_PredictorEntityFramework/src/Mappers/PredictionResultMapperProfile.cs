/*
 * Maps prediction results between the model type hierarchy and one Entities.PredictionResult type
 * in both directions. Failure, invalid-model and success results all become the same entity, and
 * columns that a result kind does not use are ignored or set to null. Base-typed mappings are sent
 * to the derived maps through Include. Entity-to-model mapping and success-to-entity mapping are
 * handled by PredictionResultConverter.
 */
using Predictor.EntityFramework.Mappers.Converters;

namespace Predictor.EntityFramework.Mappers;

using AutoMapper;

using Predictor.EntityFramework.Entities;
using Predictor.Models;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

public class PredictionResultMapperProfile : Profile
{
    public PredictionResultMapperProfile()
    {
        // Include makes a base-typed mapping of a derived instance use that derived map. Derived
        // maps inherit these Ignore settings, so a column stays unset unless a derived map maps
        // it.
        CreateMap<Models.PredictionResult, Entities.PredictionResult>()
            .Include<PredictionFailureResult, Entities.PredictionResult>()
            .Include<InvalidModelPredictionFailureResult, Entities.PredictionResult>()
            .Include<PredictionSuccessResult, Entities.PredictionResult>()
            .ForMember(x => x.Systems, opt => opt.Ignore())
            .ForMember(x => x.FailureReason, opt => opt.Ignore())
            .ForMember(x => x.FailureStep, opt => opt.Ignore())
            .ForMember(x => x.PredictionId, opt => opt.Ignore())
            .ForMember(x => x.TotalSteps, opt => opt.Ignore())
            .ForMember(x => x.Detail, opt => opt.Ignore())
            .ReverseMap()
                .ConvertUsing<PredictionResultConverter>();

        // Reason and Step fill FailureReason and FailureStep. TotalSteps is forced to null, and
        // Detail and PredictionId stay ignored through the inherited base settings.
        CreateMap<PredictionFailureResult, Entities.PredictionResult>()
            .ForMember(x => x.FailureReason, opt => opt.MapFrom(src => src.Reason))
            .ForMember(x => x.FailureStep, opt => opt.MapFrom(src => src.Step))
            .ForMember(x => x.Systems, opt => opt.Ignore())
            .ForMember(x => x.TotalSteps, opt => opt.MapFrom(_ => (int?)null));

        CreateMap<Entities.PredictionResult, PredictionFailureResult>()
            .ForMember(x => x.Reason, opt => opt.MapFrom(src => src.FailureReason))
            .ForMember(x => x.Step, opt => opt.MapFrom(src => src.FailureStep));

        // Validation results are stored as a string through InvalidModelValidationResultConverter,
        // and this pair of maps also serves member pairings such as Results and Detail.
        CreateMap<IList<ValidationResult>, string>()
            .ConvertUsing<InvalidModelValidationResultConverter>();

        CreateMap<string, IList<ValidationResult>>()
            .ConvertUsing<InvalidModelValidationResultConverter>();

        CreateMap<InvalidModelPredictionFailureResult, Entities.PredictionResult>()
            .ForMember(x => x.FailureReason, opt => opt.MapFrom(src => src.Reason))
            .ForMember(x => x.FailureStep, opt => opt.MapFrom(src => src.Step))
            .ForMember(x => x.Detail, opt => opt.MapFrom(src => src.Results))
            .ForMember(x => x.Systems, opt => opt.Ignore())
            .ForMember(x => x.TotalSteps, opt => opt.MapFrom(_ => (int?)null))
            .ForMember(x => x.PredictionId, opt => opt.Ignore());

        CreateMap<Entities.PredictionResult, InvalidModelPredictionFailureResult>()
            .ForMember(x => x.Reason, opt => opt.MapFrom(src => src.FailureReason))
            .ForMember(x => x.Step, opt => opt.MapFrom(src => src.FailureStep))
            .ForMember(x => x.Results, opt => opt.MapFrom(src => src.Detail));

        // Success results skip member mapping and are built wholly by PredictionResultConverter,
        // while the entity-to-success direction below matches members by name.
        CreateMap<PredictionSuccessResult, Entities.PredictionResult>()
            .ConvertUsing<PredictionResultConverter>();

        CreateMap<Entities.PredictionResult, PredictionSuccessResult>();
    }
}
