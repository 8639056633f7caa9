/*
 * Builds a canonical string from a claim set's group and role claims, so equal access compares
 * equal regardless of claim order, case or duplicates. Values are trimmed and deduplicated
 * case-insensitively, and the built-in groups present collapse to the earliest listed one. The
 * result is lowercased, sorted ordinally and joined with "|". Null means no access values were
 * found.
 */
using System.Security.Claims;

namespace OAuthAgent.Services;

internal static class OAuthAccessFingerprintBuilder
{
    /// <summary>
    /// Order matters: the first entry found among the values replaces all other built-in groups
    /// that are present.
    /// </summary>
    private static readonly string[] BuiltInOAuthAccessGroupOrder = new[]
    {
        "Public",
        "Analyst",
        "Administrator",
        "Super User",
    };

    public static string? Build(IEnumerable<Claim>? claims)
    {
        if (claims == null)
        {
            return null;
        }

        var values = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var claim in claims)
        {
            if (claim == null || !IsAccessClaimType(claim.Type))
            {
                continue;
            }

            AddClaimValue(values, claim.Value);
        }

        return BuildFromValues(values);
    }

    /// <summary>
    /// For example, {" Administrator", "analyst", "Sales"} matches Analyst and Administrator, so
    /// the canonical group is "Analyst". After collapsing, the set is {"Sales", "Analyst"}, and
    /// lowercasing and sorting give "analyst|sales".
    /// </summary>
    private static string? BuildFromValues(ISet<string>? values)
    {
        var normalizedValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (values != null)
        {
            foreach (var value in values)
            {
                var normalized = TrimToNull(value);
                if (normalized != null)
                {
                    normalizedValues.Add(normalized);
                }
            }
        }

        var matchedBuiltInGroups = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        string? canonicalBuiltInGroup = null;

        foreach (var builtInGroup in BuiltInOAuthAccessGroupOrder)
        {
            if (!ContainsValueIgnoreCase(normalizedValues, builtInGroup))
            {
                continue;
            }

            matchedBuiltInGroups.Add(builtInGroup);
            canonicalBuiltInGroup ??= builtInGroup;
        }

        if (matchedBuiltInGroups.Count > 0)
        {
            // The SortedSet compares with OrdinalIgnoreCase, so a value like "ANALYST" is also
            // removed.
            normalizedValues.RemoveWhere(value => matchedBuiltInGroups.Contains(value));
            normalizedValues.Add(canonicalBuiltInGroup!);
        }

        var orderedValues = normalizedValues
            .Select(NormalizeValue)
            .Where(value => value != null)
            .OrderBy(value => value, StringComparer.Ordinal)
            .ToArray();

        return orderedValues.Length == 0
            ? null
            : string.Join("|", orderedValues);
    }

    /// <summary>
    /// The type is trimmed and lowercased, then matched exactly against short names or against the
    /// tail of URI-form types such as ".../claims/role".
    /// </summary>
    private static bool IsAccessClaimType(string? claimType)
    {
        var normalized = NormalizeValue(claimType);
        if (normalized == null)
        {
            return false;
        }

        return normalized == "group" ||
               normalized == "groups" ||
               normalized == "role" ||
               normalized == "roles" ||
               normalized == "memberof" ||
               normalized == "member_of" ||
               normalized.EndsWith("/claims/group", StringComparison.Ordinal) ||
               normalized.EndsWith("/claims/groups", StringComparison.Ordinal) ||
               normalized.EndsWith("/claims/role", StringComparison.Ordinal) ||
               normalized.EndsWith("/claims/memberof", StringComparison.Ordinal) ||
               normalized.EndsWith("/claims/member_of", StringComparison.Ordinal);
    }

    private static void AddClaimValue(ICollection<string> values, string? value)
    {
        var normalized = TrimToNull(value);
        if (normalized != null)
        {
            values.Add(normalized);
        }
    }

    private static string? NormalizeValue(string? value)
    {
        if (TrimToNull(value) is { } trimmed)
        {
            return trimmed.ToLowerInvariant();
        }

        return null;
    }

    private static string? TrimToNull(string? value)
    {
        if (value == null)
        {
            return null;
        }

        var trimmed = value.Trim();
        return trimmed.Length == 0 ? null : trimmed;
    }

    /// <summary>
    /// A linear scan that compares the trimmed, lowercased forms of both sides.
    /// </summary>
    private static bool ContainsValueIgnoreCase(IEnumerable<string>? values, string? candidate)
    {
        var normalizedCandidate = NormalizeValue(candidate);
        return normalizedCandidate != null &&
               values != null &&
               values.Any(value => normalizedCandidate == NormalizeValue(value));
    }
}
