/*
 * Contract that maps model state errors, claims, authorization state and a logout URL to the view
 * models the agent's API controllers return.
 */
using System.Collections.Generic;
using System.Security.Claims;
using Core.Api.ViewModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using OAuthAgent.Results;

namespace OAuthAgent.ViewModels
{
    public interface IModelFactory
    {
        ICollection<ModelStateErrorViewModel> Create(ModelStateDictionary modelState);
        ICollection<ClaimViewModel> Create(ICollection<Claim> model);
        StartLoginViewModel Create(AuthorizeState state);
        LogoutViewModel Create(string logoutUrl);
    }
}
