namespace OAuthAgent.ViewModels;

/// <summary>
/// The SPA's information on where to redirect the user to start a login
/// </summary>
public class StartLoginViewModel
{
    /// <summary>
    /// An authorization request URL to go to
    /// </summary>
    public string? AuthorizationRequestUrl { get; set; }
}
