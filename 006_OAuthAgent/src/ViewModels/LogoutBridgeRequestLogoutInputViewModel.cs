namespace OAuthAgent.ViewModels;

/// <summary>
/// Provides the OAuth agent with the trusted bridge token required to restore logout state
/// inside the hidden logout hop.
/// </summary>
public class LogoutBridgeRequestLogoutInputViewModel
{
    /// <summary>
    /// An omitted JSON field binds as null, so callers must check it.
    /// </summary>
    public string? BridgeToken { get; set; }
}
