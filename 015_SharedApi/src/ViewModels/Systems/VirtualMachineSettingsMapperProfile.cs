using AutoMapper;
using Shared.Models;
using Hal;

namespace Shared.Api.ViewModels.Systems
{
    /// <summary>
    /// Renames the CPU fields in both directions: CpuCount to Vcpus, CpuLimit to Limit,
    /// CpuReservation to Reservation and CpuShares to Shares. Links is ignored in the forward map
    /// because SystemModelFactory assigns it in AfterMap. Renaming a member on either side means
    /// updating both the forward and the reverse mapping.
    /// </summary>
    public class VirtualMachineSettingsMapperProfile : Profile
    {
        public VirtualMachineSettingsMapperProfile()
        {
            CreateMap<VirtualMachineSettings, VirtualMachineSettingsViewModel>()
                .ForMember(x => x.Vcpus, opt => opt.MapFrom(src => src.CpuCount))
                .ForMember(x => x.Limit, opt => opt.MapFrom(src => src.CpuLimit))
                .ForMember(x => x.Reservation, opt => opt.MapFrom(src => src.CpuReservation))
                .ForMember(x => x.Shares, opt => opt.MapFrom(src => src.CpuShares))
                .ForMember(x => x.Links, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(x => x.CpuCount, opt => opt.MapFrom(src => src.Vcpus))
                .ForMember(x => x.CpuLimit, opt => opt.MapFrom(src => src.Limit))
                .ForMember(x => x.CpuReservation, opt => opt.MapFrom(src => src.Reservation))
                .ForMember(x => x.CpuShares, opt => opt.MapFrom(src => src.Shares));
        }
    }

    /// <summary>
    /// Uses API names for the VM CPU settings. Each value comes from the Cpu-prefixed member of
    /// VirtualMachineSettings.
    /// </summary>
    public class VirtualMachineSettingsViewModel : Hal.Resource
    {
        /// <summary>
        /// Maximum number of virtual CPUs allowed
        /// </summary>
        public int Vcpus { get; set; }

        /// <summary>
        /// Minimal CPU allocated to a virtual machine
        /// </summary>
        public int Reservation { get; set; }

        /// <summary>
        /// Maximum CPU allocated to a virtual machine
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Resource allocation share relative to other resource consumers
        /// </summary>
        public int Shares { get; set; }
    }
}
