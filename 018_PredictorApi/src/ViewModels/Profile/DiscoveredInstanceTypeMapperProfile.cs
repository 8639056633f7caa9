/*
 * Registers a two-way map between discovered instances and their view model, matching members by
 * name.
 */
using Predictor.Models.Profile;

namespace Predictor.Api.ViewModels.Profile;

public class DiscoveredInstanceTypeMapperProfile : AutoMapper.Profile
{
  public DiscoveredInstanceTypeMapperProfile()
  {
    CreateMap<DiscoveredInstance, DiscoveredInstanceTypeViewModel>()
      .ReverseMap();
  }
}
