/*
 * Registers AutoMapper maps from the reclamation models to their view models. The two HAL resource
 * maps ignore Links, so configuration validation does not require a matching source member for it.
 */
using AutoMapper;
using Hre.Models.Reclamation;

namespace Hre.Api.ViewModels.Reclamation
{
    public class ReclamationMapperProfile : Profile
    {
        public ReclamationMapperProfile()
        {
            CreateMap<ReclamationByGroup, ReclamationByGroupViewModel>()
                .ForMember(x => x.Links, opt => opt.Ignore());

            CreateMap<ReclamationBySystem, ReclamationBySystemViewModel>()
                .ForMember(x => x.Links, opt => opt.Ignore());

            CreateMap<ReclamationByTopn, ReclamationByTopnViewModel>();
            CreateMap<ReclamationByTotal, ReclamationByTotalViewModel>();
        }
    }
}
