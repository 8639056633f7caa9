using Predictor.Models.Profile;

namespace Predictor.Api.ViewModels.Profile;

public class DiscoveredCpuTypeMapperProfile : AutoMapper.Profile
{
  public DiscoveredCpuTypeMapperProfile()
  {
    CreateMap<DiscoveredCpu, DiscoveredCpuTypeViewModel>();

    // Type and Model are forced to null, even when mapping onto an existing DiscoveredCpu.
    CreateMap<DiscoveredCpuTypeViewModel, DiscoveredCpu>()
      .ForMember(x => x.Type, opt => opt.MapFrom(src => (string)null)) // No longer in use, must be NULL.
      .ForMember(x => x.Model, opt => opt.MapFrom(src => (string)null)); // No longer in use, must be NULL.

    CreateMap<UpdateCpuProfileDiscoveredType, DiscoveredCpuTypeViewModel>()
      .ReverseMap();
  }
}
