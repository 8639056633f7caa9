/*
 * Registers two-way AutoMapper maps between the group and system efficiency models and their view
 * models, with Links left out of the mapping.
 */
using Core.Serialization;
using Hal;
using Hre.Models;
using System.Net.Http;

namespace Hre.Api.ViewModels
{
    public class EfficiencyMapperProfile : AutoMapper.Profile
    {
        public EfficiencyMapperProfile()
        {
            CreateMap<GroupEfficiency, GroupEfficiencyViewModel>().ForMember(x => x.Links, opt => opt.Ignore()).ReverseMap();
            CreateMap<SystemEfficiency, SystemEfficiencyViewModel>().ForMember(x => x.Links, opt => opt.Ignore()).ReverseMap();
        }
    }
}
