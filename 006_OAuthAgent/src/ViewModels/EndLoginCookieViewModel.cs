namespace OAuthAgent.ViewModels;

/// <summary>
/// The state cookie we send to the UI, returned on the END login response
/// </summary>
public class EndLoginCookieViewModel
{
    /// <summary>
    /// The random state that protects against CSRF
    /// </summary>
    public string? State { get; set; }

    /// <summary>
    /// The random code verifier used for PKCE
    /// </summary>
    public string? CodeVerifier { get; set; }
}
