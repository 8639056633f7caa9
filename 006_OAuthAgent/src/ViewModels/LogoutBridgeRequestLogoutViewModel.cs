namespace OAuthAgent.ViewModels;

/// <summary>
/// Returns the OAuth agent result after the trusted hidden logout hop has requested logout.
/// </summary>
public class LogoutBridgeRequestLogoutViewModel
{
    /// <summary>
    /// Serialized by property name, so renaming it changes the JSON contract.
    /// </summary>
    public bool LogoutRequested { get; set; }
}
