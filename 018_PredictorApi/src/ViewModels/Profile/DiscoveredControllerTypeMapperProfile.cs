/*
 * Maps both discovered controllers and controller update types to and from a view model that holds
 * only a name; mapping back to DiscoveredController leaves Disks alone.
 */
using Predictor.Models.Profile;

namespace Predictor.Api.ViewModels.Profile;

public class DiscoveredControllerTypeMapperProfile : AutoMapper.Profile
{
  public DiscoveredControllerTypeMapperProfile()
  {
    CreateMap<DiscoveredController, DiscoveredControllerTypeViewModel>()
      .ReverseMap()
      .ForMember(x => x.Disks, opt => opt.Ignore());

    CreateMap<UpdateControllerProfileDiscoveredType, DiscoveredControllerTypeViewModel>()
      .ReverseMap();
  }
}
