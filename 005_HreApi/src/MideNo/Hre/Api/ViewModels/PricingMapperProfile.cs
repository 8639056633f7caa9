/*
 * Registers two-way AutoMapper maps between each pricing type and its read and edit view models.
 * The reverse edit maps are the ones the factory's Parse methods rely on.
 */
using AutoMapper;
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class PricingMapperProfile : Profile
    {
        public PricingMapperProfile()
        {
            CreateMap<InstancePricing, InstancePricingViewModel>()
                .ReverseMap();

            CreateMap<InstancePricing, EditInstancePricingViewModel>()
                .ReverseMap();

            CreateMap<DefaultPricing, DefaultPricingViewModel>()
                .ReverseMap();

            CreateMap<DefaultPricing, EditDefaultPricingViewModel>()
                .ReverseMap();
        }
    }
}
