/*
 * Registers a two-way map between PlanEventSystemViewModel and the PlanEventSystem model, matching
 * members by name.
 */
using AutoMapper;
using PlanEventSystem = Predictor.Models.Plan.PlanEventSystem;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanEventSystemMapperProfile : AutoMapper.Profile
    {
        public PlanEventSystemMapperProfile()
        {
            CreateMap<PlanEventSystemViewModel, PlanEventSystem>().ReverseMap();
        }
    }
}
