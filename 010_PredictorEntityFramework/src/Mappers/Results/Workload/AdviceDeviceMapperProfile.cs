/*
 * Registers two-way maps from the advice device models, including the VmWare variant, to their
 * result entities, relying on same-name member matching since no member is configured.
 */
namespace Predictor.EntityFramework.Mappers.Results.Workload
{
    public class AdviceDeviceMapperProfile : AutoMapper.Profile
    {
        public AdviceDeviceMapperProfile()
        {
            CreateMap<Models.Results.Workload.Advice.Device, EntityFramework.Entities.Results.Workload.AdviceDevice>()
                .ReverseMap()
                ;
            CreateMap<Models.Results.Workload.Advice.VmWareDevice, EntityFramework.Entities.Results.Workload.VmWareDevice>()
                .ReverseMap()
                ;
        }
    }
}
