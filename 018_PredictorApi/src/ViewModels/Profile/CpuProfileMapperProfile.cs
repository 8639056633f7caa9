/*
 * Sets up AutoMapper maps that convert the CPU profile model to its view model and back, and a
 * one-way map from the edit input to the update model.
 */
namespace Predictor.Api.ViewModels.Profile;

public class CpuProfileMapperProfile : AutoMapper.Profile
{
  public CpuProfileMapperProfile()
  {
    // Links is left unset toward the view model, and Id is left unset when mapping back.
    CreateMap<Models.Profile.CpuProfile, CpuProfileViewModel>()
      .ForMember(x => x.DiscoveredType, opt => opt.MapFrom(src => src.Discovered))
      .ForMember(x => x.Links, opt => opt.Ignore())
      .ReverseMap()
      .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType))
      .ForMember(x => x.Id, opt => opt.Ignore())
      .AfterMap((viewModel, model) => {
        // This runs after Discovered has been copied from DiscoveredType, and it is skipped when
        // nothing was discovered.
        if (model.Discovered != null)
          model.Discovered.Type = null; // Ensures that 'Discovered.Type' is NULL, as it is obsolete.
      });

    // No reverse map is declared, and Definition feeds DefinitionId.
    CreateMap<EditCpuProfileInputViewModel, Models.Profile.UpdateCpuProfile>()
      .ForMember(x => x.DefinitionId, opt => opt.MapFrom(src => src.Definition))
      .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType));
  }
}
