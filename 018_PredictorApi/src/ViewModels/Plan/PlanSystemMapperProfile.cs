/*
 * Maps plan systems both ways. The base system pair matches purely by name, while PlanSystem's
 * WorkloadSet is paired with the view model's SelectedWorkloadSet in each direction.
 */
using AutoMapper;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanSystemMapperProfile : AutoMapper.Profile
    {
        public PlanSystemMapperProfile()
        {
            CreateMap<PlanBaseSystemViewModel, Predictor.Models.Plan.PlanBaseSystem>().ReverseMap();

            CreateMap<PlanSystemViewModel, Predictor.Models.Plan.PlanSystem>()
                .ForMember(x => x.WorkloadSet, opt => opt.MapFrom(src => src.SelectedWorkloadSet))
                .ReverseMap()
                .ForMember(x => x.SelectedWorkloadSet, opt => opt.MapFrom(src => src.WorkloadSet));
        }
    }
}
