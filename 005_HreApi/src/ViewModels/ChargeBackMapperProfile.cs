/*
 * Registers AutoMapper maps between the group and system chargeback models and their view models,
 * in both directions through ReverseMap, with Links left out of the mapping.
 */
using Core.Serialization;
using Hal;
using Hre.Models;
using System.Net.Http;

namespace Hre.Api.ViewModels
{
    public class ChargeBackMapperProfile : AutoMapper.Profile
    {
        public ChargeBackMapperProfile()
        {
            CreateMap<GroupChargeBack, GroupChargeBackViewModel>().ForMember(x => x.Links, opt => opt.Ignore()).ReverseMap();
            CreateMap<SystemChargeBack, SystemChargeBackViewModel>().ForMember(x => x.Links, opt => opt.Ignore()).ReverseMap();
        }
    }
}
