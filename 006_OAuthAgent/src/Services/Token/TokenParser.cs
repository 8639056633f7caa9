/*
 * Turns a compact JWT string into a flat list of claims by Base64url-decoding the payload segment
 * and mapping each top-level JSON property by its type. The header is decoded but not used, and
 * the signature segment is not read. Blank input returns an empty array and input without exactly
 * three dot-separated segments returns an empty list, both without error. Decoding or
 * deserialization errors propagate to the caller.
 */
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace OAuthAgent.Services.Token;

public class TokenParser : ITokenParser
{
    private readonly ISerializer _serializer;

    public TokenParser(ISerializer serializer)
    {
        _serializer = serializer ?? throw new System.ArgumentNullException(nameof(serializer));
    }

    public async Task<IList<Claim>> ParseClaimsAsync(string token)
    {
        if (string.IsNullOrWhiteSpace(token))
            return Array.Empty<Claim>();

        var parts = token.Split('.');
        var claims = new List<Claim>();
        if (parts.Length != 3) return claims;

        var headerPart = parts[0];
        var payloadPart = parts[1];
        var signaturePart = parts[2];

        var headerData = Base64UrlEncoder.Decode(headerPart);
        var payloadData = Base64UrlEncoder.Decode(payloadPart);
        // Deserializing into JToken values lets each property's JSON type choose how it becomes
        // claims below.
        var data = await _serializer.DeserializeAsync<Dictionary<string, JToken>>(payloadData);
        foreach (var kvp in data)
        {
            switch (kvp.Value.Type)
            {
                // Arrays give one claim per element under the same key. For example, "aud":
                // ["a","b"] gives two aud claims.
                case JTokenType.Array:
                    {
                        var key = kvp.Key;
                        var jArray = (JArray)kvp.Value;
                        if (jArray == null)
                        {
                            break;
                        }
                        claims.AddRange(jArray.Select(item => new Claim(key, item.ToString())));
                    }
                    break;
                // Null-like values produce no claim, so a property set to JSON null disappears
                // from the list.
                case JTokenType.None:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    break;
                case JTokenType.Constructor:
                case JTokenType.Property:
                case JTokenType.Comment:
                    break;
                // Scalars become one claim holding ToString of the value. For example, true
                // becomes "True" and 1700000000 stays "1700000000".
                case JTokenType.Integer:
                case JTokenType.Float:
                case JTokenType.String:
                case JTokenType.Boolean:
                case JTokenType.Date:
                case JTokenType.Raw:
                case JTokenType.Bytes:
                case JTokenType.Guid:
                case JTokenType.Uri:
                case JTokenType.TimeSpan:
                    claims.Add(new Claim(kvp.Key, kvp.Value.ToString()));
                    break;
                // Nested objects are flattened one level, and each inner property becomes a claim
                // named after the inner property, not the outer key. For example, "address":
                // {"city":"X"} gives the claim city=X.
                case JTokenType.Object:
                    {
                        var jAttributes = ((JObject)kvp.Value).Properties();
                        claims.AddRange(jAttributes.Select(jAttr => new Claim(jAttr.Name, jAttr.Value.ToString())));
                    }
                    break;
                default:
                    {
                        var jAttributes = ((JObject)kvp.Value).Properties();
                        claims.AddRange(jAttributes.Select(jAttr => new Claim(jAttr.Name, jAttr.Value.ToString())));
                    }
                    break;
            }
        }

        return claims;
    }
}
