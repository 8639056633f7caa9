/*
 * Registers AutoMapper conversions between the domain CPU model, the CPU key entity and the CPU
 * entity types. Writing to the database, the model's identifying fields become a CpuDefinitionKey
 * that hangs off each entity, and the model's Id is stored as KeyId. Reading back, the key's
 * fields are flattened into the model. The same-type entity maps copy values between entities
 * while keeping each target's own identity.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Mappers.Converters.Hardware;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using CpuDefinition = Predictor.Models.Hardware.CpuDefinition;

namespace Predictor.EntityFramework.Mappers.Hardware
{
    public class CpuDefinitionMapperProfile : Profile
    {
        public CpuDefinitionMapperProfile()
        {
            // Only the renamed members are configured; members with matching names, such as Name,
            // Platform and MHz, map by convention.
            CreateMap<CpuDefinition, CpuDefinitionKey>()
                .ForMember(x => x.Cores, opt => opt.MapFrom(src => src.TotalCores))
                .ForMember(x => x.Threads, opt => opt.MapFrom(src => src.ThreadsPerCore));

            // Platform and Id are ignored, so a key built from a discovered CPU keeps the
            // destination's existing or default values for them until a caller sets them.
            CreateMap<DiscoveredCpu, CpuDefinitionKey>()
                .ForMember(x => x.Platform, opt => opt.Ignore())
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Name))
                .ForMember(x => x.Cores, opt => opt.MapFrom(src => src.TotalCores));

            // ConvertUsing hands the whole conversion to CpuDefinitionConverter, so the member
            // rules listed above it do not drive the result of this map.
            CreateMap<CpuDefinition, BaseCpuDefinition>()
                .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
                .ForMember(x => x.KeyId, opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ConvertUsing<CpuDefinitionConverter>();

            // Key is built from the whole model through the model-to-key map above. The model's Id
            // goes to KeyId, the entity's own Id is left alone, and the serialized speedup factors
            // must be filled in elsewhere.
            CreateMap<CpuDefinition, UserDefinedCpuDefinition>()
                .ForMember(x => x.SerializedSpeedupFactors, opt => opt.Ignore())
                .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
                .ForMember(x => x.KeyId, opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.Id, opt => opt.Ignore());

            // Same shape as the user-defined map, for the non-user entity type.
            CreateMap<CpuDefinition, Entities.Hardware.CpuDefinition>()
                .ForMember(x => x.SerializedSpeedupFactors, opt => opt.Ignore())
                .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
                .ForMember(x => x.KeyId, opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.Id, opt => opt.Ignore());

            // Include lets a map requested from the base type use the more specific map below when
            // the runtime object is one of these two derived entities.
            CreateMap<BaseCpuDefinition, CpuDefinition>()
                .Include<Entities.Hardware.CpuDefinition, CpuDefinition>()
                .Include<UserDefinedCpuDefinition, CpuDefinition>()
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.Name))
                .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.Platform))
                .ForMember(x => x.TotalCores, opt => opt.MapFrom(src => src.Key.Cores))
                .ForMember(x => x.ThreadsPerCore, opt => opt.MapFrom(src => src.Key.Threads))
                .ForMember(x => x.MHz, opt => opt.MapFrom(src => src.Key.MHz))
                .ForMember(x => x.Id, opt => opt.MapFrom(src => src.KeyId));

            CreateMap<Entities.Hardware.CpuDefinition, CpuDefinition>()
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.Name))
                .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.Platform))
                .ForMember(x => x.TotalCores, opt => opt.MapFrom(src => src.Key.Cores))
                .ForMember(x => x.ThreadsPerCore, opt => opt.MapFrom(src => src.Key.Threads))
                .ForMember(x => x.MHz, opt => opt.MapFrom(src => src.Key.MHz))
                .ForMember(x => x.Id, opt => opt.MapFrom(src => src.KeyId));

            CreateMap<UserDefinedCpuDefinition, CpuDefinition>()
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.Name))
                .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.Platform))
                .ForMember(x => x.TotalCores, opt => opt.MapFrom(src => src.Key.Cores))
                .ForMember(x => x.ThreadsPerCore, opt => opt.MapFrom(src => src.Key.Threads))
                .ForMember(x => x.MHz, opt => opt.MapFrom(src => src.Key.MHz))
                .ForMember(x => x.Id, opt => opt.MapFrom(src => src.KeyId));

            // Ignoring Id, Key and KeyId lets values be copied onto an existing instance without
            // changing its identity or key link.
            CreateMap<Entities.Hardware.CpuDefinition, Entities.Hardware.CpuDefinition>()
                .ForMember(x => x.KeyId, opt => opt.Ignore())
                .ForMember(x => x.Key, opt => opt.Ignore())
                .ForMember(x => x.Id, opt => opt.Ignore());

            CreateMap<UserDefinedCpuDefinition, UserDefinedCpuDefinition>()
                .ForMember(x => x.KeyId, opt => opt.Ignore())
                .ForMember(x => x.Key, opt => opt.Ignore())
                .ForMember(x => x.Id, opt => opt.Ignore());
        }
    }
}
