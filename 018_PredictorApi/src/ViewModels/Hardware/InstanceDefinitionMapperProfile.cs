/*
 * Defines AutoMapper conversions between hardware instance definitions and their view models. The
 * model's IsUserDefined appears to clients as UserDefined, in both directions. Edit input for
 * Azure and EC2 instances always produces a user-defined model and leaves its Id untouched.
 */
using AutoMapper;

namespace Predictor.Api.ViewModels.Hardware;

public class InstanceDefinitionMapperProfile : AutoMapper.Profile
{
    public InstanceDefinitionMapperProfile()
    {
        // A ForMember after ReverseMap configures the view-to-model direction, so UserDefined maps
        // back into IsUserDefined.
        CreateMap<Models.Hardware.InstanceDefinition, InstanceDefinitionViewModel>()
            .ForMember(x => x.UserDefined, opt => { opt.MapFrom(src => src.IsUserDefined); })
            .ForMember(x => x.Links, opt => { opt.Ignore(); })
            .ReverseMap()
            .ForMember(x => x.IsUserDefined, opt => { opt.MapFrom(src => src.UserDefined); });

        // The overview view has no speedup factors, so the reverse map ignores SpeedupFactors
        // instead of overwriting the model's value.
        CreateMap<Models.Hardware.InstanceDefinition, InstanceDefinitionOverviewViewModel>()
            .ForMember(x => x.UserDefined, opt => { opt.MapFrom(src => src.IsUserDefined); })
            .ForMember(x => x.Links, opt => { opt.Ignore(); })
            .ReverseMap()
            .ForMember(x => x.SpeedupFactors, opt => { opt.Ignore(); })
            .ForMember(x => x.IsUserDefined, opt => { opt.MapFrom(src => src.UserDefined); });

        // The base edit map includes the Azure and EC2 maps, so derived input mapped through it
        // uses the derived configuration, which copies Platform. Plain base input leaves Platform
        // unchanged.
        CreateMap<EditInstanceDefinitionInputViewModel, Models.Hardware.InstanceDefinition>()
            .Include<EditAzureInstanceDefinitionInputViewModel, Models.Hardware.InstanceDefinition>()
            .Include<EditEc2InstanceDefinitionInputViewModel, Models.Hardware.InstanceDefinition>()
            .ForMember(x => x.Id, opt => { opt.Ignore(); })
            .ForMember(x => x.Platform, opt => { opt.Ignore(); })
            .ForMember(x => x.IsUserDefined, opt => { opt.MapFrom(src => true); });

        // Like the base map, each derived edit map ignores Id and forces IsUserDefined to true.
        CreateMap<EditEc2InstanceDefinitionInputViewModel, Models.Hardware.InstanceDefinition>()
            .ForMember(x => x.Id, opt => { opt.Ignore(); })
            .ForMember(x => x.Platform, opt => { opt.MapFrom(src => src.Platform); })
            .ForMember(x => x.IsUserDefined, opt => { opt.MapFrom(src => true); });

        CreateMap<EditAzureInstanceDefinitionInputViewModel, Models.Hardware.InstanceDefinition>()
            .ForMember(x => x.Id, opt => { opt.Ignore(); })
            .ForMember(x => x.Platform, opt => { opt.MapFrom(src => src.Platform); })
            .ForMember(x => x.IsUserDefined, opt => { opt.MapFrom(src => true); });
    }
}
