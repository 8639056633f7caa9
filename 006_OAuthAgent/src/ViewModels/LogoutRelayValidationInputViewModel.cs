namespace OAuthAgent.ViewModels;

/// <summary>
/// A validation request for a logout relay token produced by the trusted logout bridge.
/// </summary>
public class LogoutRelayValidationInputViewModel
{
    /// <summary>
    /// The window id and request token repeat the bridge start input names.
    /// </summary>
    public string? RelayToken { get; set; }
    public string? VcmWindowId { get; set; }
    public string? LogoutRequestToken { get; set; }
}
