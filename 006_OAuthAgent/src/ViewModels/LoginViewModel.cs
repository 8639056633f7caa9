namespace OAuthAgent.ViewModels;

/// <summary>
/// A model to return with authentication result data
/// </summary>
public class LoginViewModel
{
    /// <summary>
    /// OPTIONAL extra parameters to set on the authorization request
    /// </summary>
    public IDictionary<string, string> ExtraParams { get; set; } = new Dictionary<string, string>();
}
