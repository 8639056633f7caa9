using System.Security.Claims;

namespace Core.Extensions;

/// <summary>
/// Builds claim lists.
/// </summary>
public static class ClaimListExtensions
{
    /// <summary>
    /// Adds a claim when it has a value, and returns the list so that calls chain.
    /// </summary>
    public static List<Claim> AddClaim(this List<Claim> source, string type, string? value)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        if (!string.IsNullOrEmpty(value))
            source.Add(new Claim(type, value));

        return source;
    }
}
