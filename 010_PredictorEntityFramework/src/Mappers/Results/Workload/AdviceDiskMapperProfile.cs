/*
 * Maps an advice disk model to its result entity and back by matching member names; the entity's
 * Id is not taken from the model.
 */
using Predictor.EntityFramework.Entities.Results.Workload;

namespace Predictor.EntityFramework.Mappers.Results.Workload
{
    public class AdviceDiskMapperProfile : AutoMapper.Profile
    {
        public AdviceDiskMapperProfile()
        {
            CreateMap<Models.Results.Workload.Advice.Disk, EntityFramework.Entities.Results.Workload.AdviceDisk>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ReverseMap()
                ;
        }
    }
}
