/*
 * Registers an AutoMapper map from the Demand model to the Demand entity and, through ReverseMap,
 * back again, matching members by AutoMapper's conventions.
 */
using AutoMapper;
using DemandModel = Predictor.Models.Calendar.Demand;
using DemandEnt = Predictor.EntityFramework.Entities.Calendar.Demand;

namespace Predictor.EntityFramework.Mappers.Calendar
{
    public class DemandMapperProfile : Profile
    {
        public DemandMapperProfile()
        {
            CreateMap<DemandModel, DemandEnt>()
                .ReverseMap();
        }
    }
}
