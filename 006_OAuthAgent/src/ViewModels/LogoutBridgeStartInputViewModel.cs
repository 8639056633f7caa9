namespace OAuthAgent.ViewModels;

/// <summary>
/// Starts the logout bridge handoff by binding the loading window to a VCM context and an
/// already-dispatched logout request token.
/// </summary>
public class LogoutBridgeStartInputViewModel
{
    /// <summary>
    /// Both are nullable; a field left out of the JSON binds as null.
    /// </summary>
    public string? VcmWindowId { get; set; }
    public string? LogoutRequestToken { get; set; }
}
