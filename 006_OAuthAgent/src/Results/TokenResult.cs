/*
 * Pairs the validated user's claims principal with the token's signature algorithm name.
 */
using System.Security.Claims;

namespace OAuthAgent.Results;

public class TokenResult
{
    public string SignatureAlgorithm { get; set; } = default!;
    
    public ClaimsPrincipal User { get; set; } = default!;
}
