/*
 * Registers instance profile mappings in both directions between model and view model, and turns
 * edit input into an update model.
 */
namespace Predictor.Api.ViewModels.Profile;

public class InstanceProfileMapperProfile : AutoMapper.Profile
{
  public InstanceProfileMapperProfile()
  {
    // Discovered becomes DiscoveredType for display, while Links is ignored so it is not mapped
    // from the model.
    CreateMap<Models.Profile.InstanceProfile, InstanceProfileViewModel>()
      .ForMember(x => x.DiscoveredType, opt => opt.MapFrom(src => src.Discovered))
      .ForMember(x => x.Links, opt => opt.Ignore())
      .ReverseMap()
      .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType))
      .ForMember(x => x.Id, opt => opt.Ignore())
      .AfterMap((viewModel, model) => {
        if (model.Discovered != null)
          model.Discovered.Type = null; // Ensures that 'Discovered.Type' is NULL, as it is obsolete.
      });

    // This is a one-way map, with Definition written into DefinitionId.
    CreateMap<EditInstanceProfileInputViewModel, Models.Profile.UpdateInstanceProfile>()
      .ForMember(x => x.DefinitionId, opt => opt.MapFrom(src => src.Definition))
      .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType));
  }
}
