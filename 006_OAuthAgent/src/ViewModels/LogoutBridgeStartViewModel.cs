namespace OAuthAgent.ViewModels;

/// <summary>
/// Returns the trusted bridge token and relay token needed by the hidden logout handoff.
/// </summary>
public class LogoutBridgeStartViewModel
{
    /// <summary>
    /// Both tokens travel in one response; either stays null unless assigned.
    /// </summary>
    public string? BridgeToken { get; set; }
    public string? RelayToken { get; set; }
}
