namespace OAuthAgent.ViewModels;

/// <summary>
/// A model used to serialize to JSON claim information
/// </summary>
public class ClaimViewModel
{
    /// <summary>
    /// Type of claim (example: "role")
    /// </summary>   
    public string? Type { get; set; }

    /// <summary>
    /// Value of claim for the given type (example: "Admin")
    /// </summary>
    public string? Value { get; set; }
}
