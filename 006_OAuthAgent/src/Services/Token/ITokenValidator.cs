/*
 * Contract for checking a token endpoint response; callers state whether an identity token must be
 * present.
 */
using System.Threading;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using OAuthAgent.Results;

namespace OAuthAgent.Services.Token
{
    public interface ITokenValidator
    {
        Task<OAuthResult<TokenResult>> ValidateAsync(TokenResponse response, bool requireIdentityToken, CancellationToken cancellationToken = default);
    }
}
