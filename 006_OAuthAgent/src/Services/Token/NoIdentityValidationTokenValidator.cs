/*
 * A TokenValidator whose identity-token step accepts a token by parsing its claims only, and
 * records the signature algorithm as "none". The other validation steps stay with the
 * TokenValidator base class.
 */
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using OAuthAgent.Configuration;
using OAuthAgent.IdentityModel;
using OAuthAgent.Results;

namespace OAuthAgent.Services.Token;

public class NoIdentityValidationTokenValidator : TokenValidator
{
    private readonly ITokenParser _parser;

    public NoIdentityValidationTokenValidator(ITokenParser parser, ICryptoHelper cryptoHelper, IOptionsSnapshot<OAuthAgentOptions> options) : base(cryptoHelper, options)
    {
        _parser = parser ?? throw new ArgumentNullException(nameof(parser));
    }

    /// <summary>
    /// Any parse exception becomes a failed result carrying its message. The identity built from
    /// the claims uses "name" as its name claim type and "role" as its role claim type.
    /// </summary>
    protected override async Task<OAuthResult<TokenResult>> ValidateIdentityTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        try
        {
            var claims = await _parser.ParseClaimsAsync(token);
            return OAuthResult<TokenResult>.Success(new TokenResult()
            {
                SignatureAlgorithm = "none",
                User = new ClaimsPrincipal(new ClaimsIdentity(claims, "none", "name", "role"))
            });
        }
        catch (Exception ex)
        {
            return OAuthResult<TokenResult>.Failure(ex.Message);
        }
    }
}
