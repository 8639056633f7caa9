namespace OAuthAgent.ViewModels;

/// <summary>
/// Reports the BFF session identity fingerprints needed by the trusted hidden logout bridge.
/// </summary>
public class LogoutBridgeStatusViewModel
{
    /// <summary>
    /// The two fingerprint strings stay null unless explicitly assigned.
    /// </summary>
    public bool IsLoggedIn { get; set; }
    public string? StableIdentityKey { get; set; }
    public string? EffectiveAccessFingerprint { get; set; }
}
