/*
 * Maps the name-only disk type view model both ways, against the discovered-disk model and against
 * the disk update type.
 */
using Predictor.Models.Profile;

namespace Predictor.Api.ViewModels.Profile;

public class DiscoveredDiskTypeMapperProfile : AutoMapper.Profile
{
  public DiscoveredDiskTypeMapperProfile()
  {
    CreateMap<DiscoveredDisk, DiscoveredDiskTypeViewModel>()
      .ReverseMap();

    CreateMap<UpdateDiskProfileDiscoveredType, DiscoveredDiskTypeViewModel>()
      .ReverseMap();
  }
}
