namespace OAuthAgent.ViewModels;

/// <summary>
/// Output after completing a login, with information about claims the UI may need
/// </summary>
public class EndLoginViewModel
{
    public bool IsLoggedIn { get; set; }
    
    public string? Antiforgery { get; set; }

    /// <summary>
    /// LoginStatusViewModel inherits these members, so renaming one changes both JSON responses.
    /// </summary>
    public bool IsLogonPromptRequired { get; set; }
}
