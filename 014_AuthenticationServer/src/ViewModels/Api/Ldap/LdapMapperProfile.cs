/*
 * AutoMapper profile between LDAP server options and the API view models. The server's Id serves
 * as its display name: create requests copy DisplayName into Id, edits leave Id untouched, and
 * outgoing models copy Id back into DisplayName. Attributes and Links are never mapped, and Order
 * is left for the factory to set.
 */
namespace AuthenticationServer.ViewModels.Api.Ldap;

using AutoMapper;
using Identity.Extensions;
using Identity.Models.Ldap;

public class LdapMapperProfile : Profile
{
    public LdapMapperProfile()
    {
        CreateMap<CreateLdapServerSettingsViewModel, LdapServerOptions>()
            .ForMember(x => x.Attributes, opt => opt.Ignore())
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.DisplayName));

        CreateMap<EditLdapServerSettingsViewModel, LdapServerOptions>()
            .ForMember(x => x.Attributes, opt => opt.Ignore())
            .ForMember(x => x.Id, opt => opt.Ignore());

        CreateMap<LdapServerOptions, LdapServerSettingsViewModel>()
            .ForMember(x => x.Links, opt => opt.Ignore())
            .ForMember(x => x.Port, opt => opt.MapFrom(src => src.GetPort()))
            .ForMember(x => x.DisplayName, opt => opt.MapFrom(src => src.Id));

        CreateMap<LdapServerOptions, LdapServerOverviewViewModel>()
            .ForMember(x => x.Order, opt => opt.Ignore())
            .ForMember(x => x.Links, opt => opt.Ignore())
            .ForMember(x => x.DisplayName, opt => opt.MapFrom(src => src.Id));

        // ReverseMap makes bind credentials map in both directions with the same member names.
        CreateMap<LdapServerCredentials, LdapServerBindCredentialsViewModel>()
            .ReverseMap();
    }
}
