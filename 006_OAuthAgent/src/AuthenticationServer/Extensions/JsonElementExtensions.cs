using Duende.IdentityModel.Client;
using System.Text.Json;

namespace AuthenticationServer.Extensions;

public static class JsonElementExtensions
{
 #region Interface Methods

    /// <summary>
    /// Attempt to read a long field from a JSON element
    /// </summary>
    public static long? TryGetLong(this JsonElement json, string name)
    {
        // A missing or non-numeric field fails the parse, so null is returned instead of throwing.
        if (long.TryParse(json.TryGetString(name), out var value))
        {
            return value;
        }

        return null;
    }

#endregion
}
