/*
 * Registers the map from KpiLog to KpiLogViewModel, using name-based member matching only.
 */
using Core.Serialization;
using Hal;
using Hre.Models;
using System.Net.Http;

namespace Hre.Api.ViewModels
{
    public class KpiLogMapperProfile : AutoMapper.Profile
    {
        public KpiLogMapperProfile()
        {
            CreateMap<KpiLog, KpiLogViewModel>();
        }
    }
}
