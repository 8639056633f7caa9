/*
 * Contract for hash checks keyed by signature algorithm and for generating random OAuth state and
 * PKCE data.
 */
using System.Security.Cryptography;

namespace OAuthAgent.IdentityModel
{
    public interface ICryptoHelper
    {
        HashAlgorithm GetMatchingHashAlgorithm(string signatureAlgorithm);
        bool ValidateHash(string data, string hashedData, string signatureAlgorithm);
        string CreateState(int length);
        Pkce CreatePkceData();
    }
}
