/*
 * AutoMapper configuration that translates controller definitions between the flat model, whose
 * Name, Platform and Id sit on one object, and the entity shapes, which hold Name and Platform in
 * a separate Key object and the model's Id in KeyId. Going from model to entity, each map builds
 * Key from the whole model and copies the model's Id into KeyId. Going back, each map reads
 * Key.Name, Key.Platform and KeyId. Entity-to-same-entity maps copy contents while keeping the
 * destination's key and identity.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using ControllerDefinition = Predictor.Models.Hardware.ControllerDefinition;

namespace Predictor.EntityFramework.Mappers.Hardware
{
    public class ControllerDefinitionMapperProfile : Profile
    {
        public ControllerDefinitionMapperProfile()
        {
            CreateMap<ControllerDefinition, ControllerDefinitionKey>();
            // Only Name is taken from a discovered controller, so the resulting key's Platform and
            // Id stay at their defaults unless they are set afterward.
            CreateMap<DiscoveredController, ControllerDefinitionKey>()
                .ForMember(x => x.Platform, opt =>
                {
                    opt.Ignore();
                }).ForMember(x => x.Id, opt =>
                {
                    opt.Ignore();
                })
                .ForMember(x => x.Name, opt =>
                {
                    opt.MapFrom(src => src.Name);
                });

            // The mapping to the base type is handed entirely to ControllerDefinitionConverter, so
            // no member rules apply to it.
            CreateMap<ControllerDefinition, BaseControllerDefinition>().ConvertUsing<Converters.Hardware.ControllerDefinitionConverter>();

            CreateMap<ControllerDefinition, UserDefinedControllerDefinition>()
                .ForMember(x => x.Key, opt =>
                {
                    // Mapping the whole source object reuses the model-to-key map declared above,
                    // so the model's Name and Platform end up in the new Key.
                    opt.MapFrom(src => src);
                }).ForMember(x => x.KeyId, opt =>
                {
                    opt.MapFrom(src => src.Id);
                })
                .ForMember(x => x.Id, opt =>
                {
                    // The entity's own Id is not filled from the model, because the model's Id
                    // already goes into KeyId.
                    opt.Ignore();
                });
            CreateMap<ControllerDefinition, Entities.Hardware.ControllerDefinition>()
                .ForMember(x => x.Key, opt =>
                {
                    opt.MapFrom(src => src);
                }).ForMember(x => x.KeyId, opt =>
                {
                    opt.MapFrom(src => src.Id);
                })
                .ForMember(x => x.Id, opt =>
                {
                    opt.Ignore();
                });

            // The Include calls make a map requested from the base type use the derived map
            // whenever the source's runtime type is one of those two entity classes.
            CreateMap<BaseControllerDefinition, ControllerDefinition>()
                .ForMember(x => x.Name, opt =>
                {
                    opt.MapFrom(src => src.Key.Name);
                })
                .ForMember(x => x.Platform, opt =>
                {
                    opt.MapFrom(src => src.Key.Platform);
                })
                .ForMember(x => x.Id, opt =>
                {
                    opt.MapFrom(src => src.KeyId);
                })
                .Include<Entities.Hardware.ControllerDefinition, ControllerDefinition>()
                .Include<UserDefinedControllerDefinition, ControllerDefinition>();
            CreateMap<Entities.Hardware.ControllerDefinition, ControllerDefinition>()
                .ForMember(x => x.Name, opt =>
                {
                    opt.MapFrom(src => src.Key.Name);
                })
                .ForMember(x => x.Platform, opt =>
                {
                    opt.MapFrom(src => src.Key.Platform);
                })
                .ForMember(x => x.Id, opt =>
                {
                    opt.MapFrom(src => src.KeyId);
                });

            CreateMap<UserDefinedControllerDefinition, ControllerDefinition>()
                .ForMember(x => x.Name, opt =>
                {
                    opt.MapFrom(src => src.Key.Name);
                })
                .ForMember(x => x.Platform, opt =>
                {
                    opt.MapFrom(src => src.Key.Platform);
                })
                .ForMember(x => x.Id, opt =>
                {
                    opt.MapFrom(src => src.KeyId);
                });

            // These self-maps copy one entity's remaining members onto another, leaving the
            // destination's KeyId, Key and Id unchanged.
            CreateMap<Entities.Hardware.ControllerDefinition, Entities.Hardware.ControllerDefinition>()
                .ForMember(x => x.KeyId, opt =>
                {
                    opt.Ignore();
                })
                .ForMember(x => x.Key, opt =>
                {
                    opt.Ignore();
                })
                .ForMember(x => x.Id, opt =>
                {
                    opt.Ignore();
                });
            CreateMap<UserDefinedControllerDefinition, UserDefinedControllerDefinition>()
                .ForMember(x => x.KeyId, opt =>
                {
                    opt.Ignore();
                })
                .ForMember(x => x.Key, opt =>
                {
                    opt.Ignore();
                })
                .ForMember(x => x.Id, opt =>
                {
                    opt.Ignore();
                });
        }
    }
}
