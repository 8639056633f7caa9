/*
 * Contract for extracting the claims carried in a token string.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace OAuthAgent.Services.Token
{
    public interface ITokenParser
    {
        Task<IList<Claim>> ParseClaimsAsync(string token);
    }
}
