namespace OAuthAgent.ViewModels;

/// <summary>
/// The validation result for a trusted logout relay token.
/// </summary>
public class LogoutRelayValidationViewModel
{
    /// <summary>
    /// Defaults to false, so an unset result reports the token invalid.
    /// </summary>
    public bool IsValid { get; set; }
}
