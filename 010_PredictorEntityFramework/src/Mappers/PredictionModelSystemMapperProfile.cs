/*
 * AutoMapper profile that maps the domain PredictionModelSystem to and from the Entity Framework
 * entities. The domain-to-entity map fills the entity's Key by reusing the
 * domain-to-PredictionSystemKey map on the same source object. The reverse maps pull system fields
 * through Key.System and time and workload fields through Key. SystemModelInput also maps into the
 * domain model through its Key.
 */
using System;
using AutoMapper;
using Predictor.EntityFramework.Entities;
using Predictor.Models;
using PredictionModelSystem = Predictor.Models.PredictionModelSystem;

namespace Predictor.EntityFramework.Mappers
{
  public class PredictionModelSystemMapperProfile : Profile
  {
    public PredictionModelSystemMapperProfile()
    {
      // Domain Id becomes SystemId. The System navigation, ModelInput and the key's own Id are
      // ignored, so only SystemId and same-named members are copied. ReverseMap also registers the
      // key-to-domain direction.
      CreateMap<PredictionModelSystem, PredictionSystemKey>()
        .ForMember(x => x.SystemId, opt => opt.MapFrom(src => src.Id))
        .ForMember(x => x.System, opt => opt.Ignore())
        .ForMember(x => x.ModelInput, opt => opt.Ignore())
        .ForMember(x => x.Id, opt => opt.Ignore())
        .ReverseMap();

      // Mapping Key from the whole source makes AutoMapper apply the PredictionSystemKey map
      // above. KeyId, Model, PredictionModelId and SerializedWorkloadAttributes are left unset.
      CreateMap<PredictionModelSystem, EntityFramework.Entities.PredictionModelSystem>()
        .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
        .ForMember(x => x.KeyId, opt => opt.Ignore())
        .ForMember(x => x.Model, opt => opt.Ignore())
        .ForMember(x => x.PredictionModelId, opt => opt.Ignore())
        .ForMember(x => x.SerializedWorkloadAttributes, opt => opt.Ignore())
        .ReverseMap()
        .ConstructUsing((x,y) => new PredictionModelSystem())
        .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Key.System.Id))
        .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.System.Name))
        .ForMember(x => x.Type, opt => opt.MapFrom(src => src.Key.System.Type))
        .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.System.Platform))
        .ForMember(x => x.WorkloadSet, opt => opt.MapFrom(src => src.Key.WorkloadSet))
        .ForMember(x => x.StartTime, opt => opt.MapFrom(src => src.Key.StartTime))
        .ForMember(x => x.EndTime, opt => opt.MapFrom(src => src.Key.EndTime))
        .ForMember(x => x.ModelInput, opt =>
        {
          // When Key.ModelInput is null, the member is skipped and the fresh object's ModelInput
          // keeps its constructed value.
          opt.Condition(src => src.Key.ModelInput != null);
          opt.MapFrom(src => src.Key.ModelInput.ModelInput);
        });

      // Unlike the entity reverse map, this one also copies capacity-plan, monitor, secondary-id,
      // virtual-type and timestamp fields from Key.System. WorkloadAttributes is not mapped.
      CreateMap<SystemModelInput, PredictionModelSystem>()
        .ForMember(x => x.ModelInput, opt => opt.MapFrom(src => src.ModelInput))
        .ForMember(x => x.EndTime, opt => opt.MapFrom(src => src.Key.EndTime))
        .ForMember(x => x.StartTime, opt => opt.MapFrom(src => src.Key.StartTime))
        .ForMember(x => x.WorkloadSet, opt => opt.MapFrom(src => src.Key.WorkloadSet))
        .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Key.System.Id))
        .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.System.Name))
        .ForMember(x => x.Type, opt => opt.MapFrom(src => src.Key.System.Type))
        .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.System.Platform))
        .ForMember(x => x.CapacityPlansSupported, opt => opt.MapFrom(src => src.Key.System.CapacityPlansSupported))
        .ForMember(x => x.PerformanceMonitorSupported, opt => opt.MapFrom(src => src.Key.System.PerformanceMonitorSupported))
        .ForMember(x => x.SecondaryId, opt => opt.MapFrom(src => src.Key.System.SecondaryId))
        .ForMember(x => x.VirtualTypes, opt => opt.MapFrom(src => src.Key.System.VirtualTypes))
        .ForMember(x => x.WorkloadAttributes, opt => opt.Ignore())
        .ForMember(x => x.Created, opt => opt.MapFrom(src => src.Key.System.Created))
        .ForMember(x => x.LastModified, opt => opt.MapFrom(src => src.Key.System.LastModified));
    }
  }
}
