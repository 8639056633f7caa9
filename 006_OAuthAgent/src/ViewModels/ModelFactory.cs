using AutoMapper;
using OAuthAgent.Results;
using System.Security.Claims;
using Core.Api.ViewModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace OAuthAgent.ViewModels;

public class ModelFactory : IModelFactory
{
    // Properties
    private readonly IMapper _mapper;

    public ModelFactory(IMapper mapper)
    {
        _mapper = mapper;
    }

    /// <summary>
    /// Creates the view models
    /// </summary>
    public ICollection<ClaimViewModel> Create(ICollection<Claim> model)
    {
        // AutoMapper copies Type and Value by matching names, using the claim map in
        // OAuthAgentMapperProfile.
        return _mapper.Map<ICollection<ClaimViewModel>>(model);
    }

    /// <summary>
    /// Creates the view models to return to the SPA
    /// </summary>
    public StartLoginViewModel Create(AuthorizeState state)
    {
        return _mapper.Map<StartLoginViewModel>(state);
    }

    /// <summary>
    /// Creates the view models to return to the SPA
    /// </summary>
    public LogoutViewModel Create(string logoutUrl)
    {
        // The profile's string map puts the string itself into LogoutUrl.
        return _mapper.Map<LogoutViewModel>(logoutUrl);
    }

    /// <summary>
    /// Translates model state validation errors into a view model sent to the UI
    /// </summary>
    public ICollection<ModelStateErrorViewModel> Create(ModelStateDictionary modelState)
    {
        // Guard early so a null dictionary fails here with a clear parameter name.
        if (modelState == null)
        {
            throw new ArgumentNullException(nameof(modelState));
        }

        // One entry per key, even with no errors: a field with two errors gives two messages, a
        // valid field an empty list.
        return modelState.Select(x => new ModelStateErrorViewModel
        {
            Field = x.Key,
            Errors = x.Value.Errors.Select(e => e.ErrorMessage).ToList()
        }).ToList();
    }
}
