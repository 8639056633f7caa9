/*
 * AutoMapper profile with two maps for controller profiles. Both maps rename the view model's
 * Definition and DiscoveredType to the model's DefinitionId and Discovered. One map turns an edit
 * input into an update model. The other runs both ways between the stored controller profile and
 * its view model.
 */
using AutoMapper;
using Predictor.Api.ViewModels.Hardware;
using Microsoft.AspNetCore.Mvc;
using Predictor.Models.Profile;
using ControllerProfiles = Predictor.Models.Profile.ControllerProfile;

namespace Predictor.Api.ViewModels.Profile
{
    public class ControllerProfileMapperProfile : AutoMapper.Profile
    {
        public ControllerProfileMapperProfile()
        {
            // Definition feeds DefinitionId and DiscoveredType feeds Discovered. The other members
            // map by matching names.
            CreateMap<EditControllerProfileInputViewModel, UpdateControllerProfile>()
                .ForMember(x => x.DefinitionId, opt => opt.MapFrom(src => src.Definition))
                .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType));

            // Links is ignored going to the view model. Id is ignored coming back, so mapping a
            // view model onto a profile leaves the profile's Id alone.
            CreateMap<ControllerProfiles, ControllerProfileViewModel>()
               .ForMember(x => x.DiscoveredType, opt => opt.MapFrom(src => src.Discovered))
               .ForMember(x => x.Links, opt => opt.Ignore())
               .ReverseMap()
               .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType))
               .ForMember(x => x.Id, opt => opt.Ignore());
        }
    }
}
