using System;
using System.Security.Cryptography;
using System.Text;
using Duende.IdentityModel;
using Microsoft.AspNetCore.WebUtilities;

namespace OAuthAgent.IdentityModel
{
    /// <summary>
    /// Hashes for token validation (at_hash), random state and PKCE data (S256).
    /// </summary>
    public class CryptoHelper : ICryptoHelper
    {
        public HashAlgorithm GetMatchingHashAlgorithm(string signatureAlgorithm)
        {
            // The hash size is the one the signature algorithm names: RS256, ES256, PS256 use SHA-256.
            return (signatureAlgorithm ?? string.Empty)[^3..] switch
            {
                "256" => SHA256.Create(),
                "384" => SHA384.Create(),
                "512" => SHA512.Create(),
                _ => throw new InvalidOperationException($"Unsupported signature algorithm '{signatureAlgorithm}'."),
            };
        }

        public bool ValidateHash(string data, string hashedData, string signatureAlgorithm)
        {
            using var algorithm = GetMatchingHashAlgorithm(signatureAlgorithm);
            var hash = algorithm.ComputeHash(Encoding.ASCII.GetBytes(data));
            // The left half of the hash, base64url encoded.
            return string.Equals(WebEncoders.Base64UrlEncode(hash[..(hash.Length / 2)]), hashedData, StringComparison.Ordinal);
        }

        public string CreateState(int length) => CryptoRandom.CreateUniqueId(length);

        public Pkce CreatePkceData()
        {
            var verifier = CryptoRandom.CreateUniqueId(32);
            return new Pkce
            {
                CodeVerifier = verifier,
                CodeChallenge = WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))),
            };
        }
    }
}
