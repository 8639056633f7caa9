namespace OAuthAgent.ViewModels;

/// <summary>
/// A model for returning login status to the SPA
/// </summary>
public class LoginStatusViewModel : EndLoginViewModel
{
    /// <summary>
    /// True if the access token is still valid
    /// </summary>
    public bool IsTokenValid { get; set; }

    /// <summary>
    /// True if the refresh token from the OAuth server is still valid
    /// </summary>
    public bool IsRefreshTokenValid { get; set; }

    /// <summary>
    /// Unix UTC expiry time needed to set the created session cookie expiration
    /// </summary>
    public long? RefreshExpiration { get; set; }

    /// <summary>
    /// Indicates if a user intentionally triggered a logout, for example by selecting the logout link
    /// </summary>
    public bool LogoutRequested { get; set; }
}
