namespace Identity.EntityFramework.Mappers
{
    using AutoMapper;
    using MideNo.Identity.EntityFramework.Entities;

    /// <summary>
    /// Configures the string mapper.
    /// </summary>
    public class LicenseSettingMapperProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseSettingMapperProfile"/> class.
        /// </summary>
        public LicenseSettingMapperProfile()
        {
            // Any string mapped to Setting through this configuration is stored as the LicenseKey
            // record, whatever the string holds.
            CreateMap<string, Setting>()
                .ForMember(x => x.Type, opt => opt.MapFrom(src => SettingType.Global))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => "LicenseKey"))
                .ForMember(x => x.Value, opt => opt.MapFrom(src => src));
        }
    }
}
