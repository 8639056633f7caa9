/*
 * Maps thresholds to their view model and, through ReverseMap, back again.
 */
using AutoMapper;
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class ThresholdMapperProfile : Profile
    {
        public ThresholdMapperProfile()
        {
            CreateMap<Threshold, ThresholdViewModel>().ReverseMap();
        }
    }
}
