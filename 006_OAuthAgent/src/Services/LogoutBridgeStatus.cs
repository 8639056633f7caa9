/*
 * Lookup result for a bridge token; the defaults mean not logged in.
 */
namespace OAuthAgent.Services;

public class LogoutBridgeStatus
{
    public bool IsLoggedIn { get; set; }
    public string? StableIdentityKey { get; set; }
    public string? EffectiveAccessFingerprint { get; set; }
}
