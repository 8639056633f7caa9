using AutoMapper;
using OAuthAgent.Results;
using System.Security.Claims;

namespace OAuthAgent.ViewModels;

public class OAuthAgentMapperProfile : Profile
{
    /// <summary>
    /// ModelFactory depends on these maps; AutoMapper throws if the profile is not loaded.
    /// </summary>
    public OAuthAgentMapperProfile()
    {
        // Map claims
        CreateMap<Claim, ClaimViewModel>();

        // Map the authorizatin request URL in a client friendly way
        CreateMap<AuthorizeState, StartLoginViewModel>()
            .ForMember(x => x.AuthorizationRequestUrl,
                opt => opt.MapFrom(p => p.Url));

        // Lets a bare URL string map straight to LogoutViewModel.
        CreateMap<string, LogoutViewModel>()
            .ForMember(x => x.LogoutUrl,
                opt => opt.MapFrom(p => p));
    }
}
