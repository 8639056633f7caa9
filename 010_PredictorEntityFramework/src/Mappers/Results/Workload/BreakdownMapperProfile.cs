/*
 * Maps workload breakdowns between model and entity, including the CPU and IO subclasses. A value
 * held as the base Breakdown type is mapped using the map for its runtime subclass.
 */
using AutoMapper;

namespace Predictor.EntityFramework.Mappers.Results.Workload
{
    public class BreakdownMapperProfile : Profile
    {
        public BreakdownMapperProfile()
        {   
            // The ignored Id and WorkloadStepId carry over to the included CpuBreakdown and
            // IoBreakdown maps.
            CreateMap<Models.Results.Workload.Breakdown, Entities.Results.Workload.Breakdown>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.WorkloadStepId, opt => opt.Ignore())
                .Include<Models.Results.Workload.CpuBreakdown, Entities.Results.Workload.CpuBreakdown>()
                .Include<Models.Results.Workload.IoBreakdown, Entities.Results.Workload.IoBreakdown>()
                .ReverseMap()
                .Include<Entities.Results.Workload.CpuBreakdown, Models.Results.Workload.CpuBreakdown>()
                .Include<Entities.Results.Workload.IoBreakdown, Models.Results.Workload.IoBreakdown>();

            CreateMap<Models.Results.Workload.CpuBreakdown, Entities.Results.Workload.CpuBreakdown>()
                .ReverseMap();

            CreateMap<Models.Results.Workload.IoBreakdown, Entities.Results.Workload.IoBreakdown>()
                .ReverseMap();
        }
    }
}
