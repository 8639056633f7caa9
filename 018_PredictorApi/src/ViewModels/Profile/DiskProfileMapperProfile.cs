/*
 * Maps disk profiles to their view model and back, and maps the edit input to the update model.
 * Discovered and DiscoveredType are linked in both directions. Links is never filled from the
 * model, and Id is never written from the view model.
 */
namespace Predictor.Api.ViewModels.Profile;

public class DiskProfileMapperProfile : AutoMapper.Profile
{
  public DiskProfileMapperProfile()
  {
    CreateMap<Models.Profile.DiskProfile, DiskProfileViewModel>()
      .ForMember(x => x.DiscoveredType, opt => opt.MapFrom(src => src.Discovered))
      .ForMember(x => x.Links, opt => opt.Ignore())
      .ReverseMap()
      .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType))
      .ForMember(x => x.Id, opt => opt.Ignore());

    // Definition carries the chosen definition's id into DefinitionId.
    CreateMap<EditDiskProfileInputViewModel, Models.Profile.UpdateDiskProfile>()
      .ForMember(x => x.DefinitionId, opt => opt.MapFrom(src => src.Definition))
      .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType));
  }
}
