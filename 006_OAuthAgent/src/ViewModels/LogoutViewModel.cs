namespace OAuthAgent.ViewModels;

/// <summary>
/// The SPA's information on where to send the user next when logging out
/// </summary>
public class LogoutViewModel
{
    /// <summary>
    /// An end session request URL
    /// </summary>
    public string? LogoutUrl { get; set; }
}
