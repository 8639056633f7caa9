namespace OAuthAgent.ViewModels;

/// <summary>
/// JSON sent by the client to request the END of a login, after receiving a code in the browser URL
/// </summary>
public class EndLoginInputViewModel
{
    /// <summary>
    /// Browser URL posted up by the UI after receving an authorization code
    /// </summary>
    public string? PageUrl { get; set; }
}
