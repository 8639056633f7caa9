/*
 * AutoMapper profile that maps LicenseStatus to LicenseStatusViewModel by matching member names,
 * leaving Links unmapped for callers to fill.
 */
using AutoMapper;
using Shared.Models.Status;
using Hal;

namespace Shared.Api.ViewModels.Configuration
{
    public class LicenseMapperProfile : Profile
    {
        public LicenseMapperProfile()
        {
            CreateMap<LicenseStatus, LicenseStatusViewModel>()
                .ForMember(x => x.Links, opt => opt.Ignore());
        }
    }
}
