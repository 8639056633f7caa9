/*
 * Converts stored claim records to security claims and flattens a claim set into a dictionary
 * keyed by claim type, in the shape of a JSON payload. ToClaimsDictionary first drops duplicate
 * claims. It stores the first value of a type as a single object and switches to a list when a
 * second value appears. GetValue turns integer, boolean and JSON-typed values into typed objects.
 */
using Duende.IdentityModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;

namespace AuthenticationServer.Extensions
{
    public static class ClaimExtensions
    {
        public static Claim ToClaim(this Identity.Models.Claim claim)
        {
            if (claim == null)
                throw new ArgumentNullException(nameof(claim));

            // Every converted claim gets this same issuer, and the value type is left null, so
            // Claim falls back to its default string type.
            var identityClaim = new Claim(claim.Type, claim.Value, null, "www.vendor.example");
            return identityClaim;
        }

        public static Dictionary<string, object> ToClaimsDictionary(this IEnumerable<Claim> claims)
        {
            var dict = new Dictionary<string, object>();
            if (claims == null)
                return dict;

            // Duplicates, as judged by ClaimComparer, are removed first, so repeating an identical
            // claim does not create a list.
            IEnumerable<Claim> distinctList = claims.Distinct(new ClaimComparer());
            foreach (var claim in distinctList)
            {
                if (!dict.ContainsKey(claim.Type))
                {
                    dict.Add(claim.Type, GetValue(claim));
                    continue;
                }

                // Example: role claims "a" then "b" first store "a", then replace it with a List
                // {"a", "b"}, and a third claim "c" is appended to that list.
                var currentValue = dict[claim.Type];
                if (currentValue is List<object> list)
                {
                    list.Add(GetValue(claim));
                    continue;
                }

                dict.Remove(claim.Type);
                dict.Add(claim.Type, new List<object> { currentValue, GetValue(claim) });
            }

            return dict;
        }

        private static object GetValue(Claim claim)
        {
            // Typed conversion happens only when parsing succeeds; an integer-typed claim with
            // value "abc" falls through and is returned as the string "abc".
            if ((claim.ValueType == "http://www.w3.org/2001/XMLSchema#integer" || claim.ValueType == "http://www.w3.org/2001/XMLSchema#integer32")
                && int.TryParse(claim.Value, out int val1))
                return val1;

            if (claim.ValueType == "http://www.w3.org/2001/XMLSchema#integer64" && long.TryParse(claim.Value, out long val2))
                return val2;

            if (claim.ValueType == "http://www.w3.org/2001/XMLSchema#boolean" && bool.TryParse(claim.Value, out bool val3))
                return val3;

            if (claim.ValueType == "json")
            {
                // Invalid JSON is swallowed here, and the raw string is returned instead.
                try
                {
                    return JsonSerializer.Deserialize<JsonElement>(claim.Value);
                }
                catch { }
            }

            return claim.Value;
        }
    }
}
