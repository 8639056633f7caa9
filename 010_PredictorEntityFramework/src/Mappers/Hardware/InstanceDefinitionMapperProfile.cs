/*
 * Configures AutoMapper conversions between the hardware instance definition model and its
 * persisted entity types. Model-to-entity maps build the nested Key from the model itself and copy
 * the model's Id into KeyId. They leave the entity's own Id unset, and the serialized speedup
 * factors too. Entity-to-model maps read Name and Platform back out of Key and take Id from KeyId.
 */
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Mappers.Converters.Hardware;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using AutoMapper;
using InstanceDefinitionModel = Predictor.Models.Hardware.InstanceDefinition;
using InstanceDefinitionEntity = Predictor.EntityFramework.Entities.Hardware.InstanceDefinition;

namespace Predictor.EntityFramework.Mappers.Hardware;

public class InstanceDefinitionMapperProfile : Profile
{
    public InstanceDefinitionMapperProfile()
    {
        // Members are matched by name, so the key takes the model's Id, Name and Platform.
        CreateMap<InstanceDefinitionModel, InstanceDefinitionKey>();

        // A discovered instance supplies no platform or id for the key; its Type becomes the key
        // Name.
        CreateMap<DiscoveredInstance, InstanceDefinitionKey>()
            .ForMember(x => x.Platform, opt => opt.Ignore())
            .ForMember(x => x.Id, opt => opt.Ignore())
            .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Type));

        // ConvertUsing hands this whole conversion to InstanceDefinitionConverter, which builds
        // the result itself, so these member settings are not what produces it.
        CreateMap<InstanceDefinitionModel, BaseInstanceDefinition>()
            .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
            .ForMember(x => x.KeyId, opt => opt.MapFrom(src => src.Id))
            .ForMember(x => x.Id, opt => opt.Ignore())
            .ConvertUsing<InstanceDefinitionConverter>();
            
        CreateMap<InstanceDefinitionModel, UserDefinedInstanceDefinition>()
            .ForMember(x => x.SerializedSpeedupFactors, opt => opt.Ignore())
            .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
            .ForMember(x => x.KeyId, opt => opt.MapFrom(src => src.Id))
            .ForMember(x => x.Id, opt => opt.Ignore());
        CreateMap<InstanceDefinitionModel, InstanceDefinitionEntity>()
            .ForMember(x => x.SerializedSpeedupFactors, opt => opt.Ignore())
            .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
            .ForMember(x => x.KeyId, opt => opt.MapFrom(src => src.Id))
            .ForMember(x => x.Id, opt => opt.Ignore());
        
        // Include makes a map from the base type use the listed derived maps when the runtime
        // object is one of those subtypes.
        CreateMap<BaseInstanceDefinition, InstanceDefinitionModel>()
            .Include<InstanceDefinitionEntity, InstanceDefinitionModel>()
            .Include<UserDefinedInstanceDefinition, InstanceDefinitionModel>()
            .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.Name))
            .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.Platform))
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.KeyId));
        
        CreateMap<InstanceDefinitionEntity, InstanceDefinitionModel>()
            .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.Name))
            .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.Platform))
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.KeyId));
        CreateMap<UserDefinedInstanceDefinition, InstanceDefinitionModel>()
            .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.Name))
            .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.Platform))
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.KeyId));
        
        // Same-type maps copy values onto an existing entity but skip KeyId, Key and Id, so an
        // update keeps the row's identity and key.
        CreateMap<InstanceDefinitionEntity, InstanceDefinitionEntity>()
            .ForMember(x => x.KeyId, opt => opt.Ignore())
            .ForMember(x => x.Key, opt => opt.Ignore())
            .ForMember(x => x.Id, opt => opt.Ignore());
        CreateMap<UserDefinedInstanceDefinition, UserDefinedInstanceDefinition>()
            .ForMember(x => x.KeyId, opt => opt.Ignore())
            .ForMember(x => x.Key, opt => opt.Ignore())
            .ForMember(x => x.Id, opt => opt.Ignore());
    }
}
