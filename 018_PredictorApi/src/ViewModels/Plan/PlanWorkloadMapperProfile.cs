/*
 * Registers a two-way map between PlanWorkloadViewModel and the PlanWorkload model, matching
 * members by name.
 */
using AutoMapper;
using PlanWorkload = Predictor.Models.Plan.PlanWorkload;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanWorkloadMapperProfile : AutoMapper.Profile
    {
        public PlanWorkloadMapperProfile()
        {
            CreateMap<PlanWorkloadViewModel, PlanWorkload>().ReverseMap();
        }
    }
}
