/*
 * Tracks logout "bridge" tokens in static, process-wide dictionaries, indexed by session keys
 * hashed from the access, refresh and identity tokens. CreateBridgeTokenAsync issues a random
 * token and files it under each session key. RequestLogoutForBridgeToken marks a pending logout
 * for that token and its keys, which HasPendingLogoutRequestAsync later reports.
 * InvalidateBridgeTokensAsync drops a session's tokens and pending requests. Relay tokens keep no
 * server state: they are time-limited, data-protected JSON checked by ValidateRelayTokenAsync.
 * Expired entries are removed lazily by PurgeExpiredTokens, which the bridge-token methods call
 * and the relay-token methods do not.
 */
using System.Collections.Concurrent;
using System.Security.Claims;
using Microsoft.AspNetCore.DataProtection;
using OAuthAgent.Services.Token;

namespace OAuthAgent.Services;

public class LogoutBridgeService : ILogoutBridgeService
{
    /// <summary>
    /// Expiry is fixed at creation and is not extended by use.
    /// </summary>
    private static readonly TimeSpan BridgeTokenLifetime = TimeSpan.FromHours(12);
    private static readonly TimeSpan PendingLogoutRequestLifetime = TimeSpan.FromHours(12);
    /// <summary>
    /// The expiry is embedded by Protect and enforced by Unprotect throwing, which
    /// ValidateRelayTokenAsync turns into false.
    /// </summary>
    private static readonly TimeSpan RelayTokenLifetime = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Static, so every instance of the service shares these maps and they are lost when the
    /// process ends.
    /// </summary>
    private static readonly ConcurrentDictionary<string, BridgeRecord> BridgeTokens =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Reverse index from session key to its bridge tokens; the inner dictionary serves as a
    /// concurrent set whose byte values are ignored. RemoveBridgeToken keeps it in step with
    /// BridgeTokens.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> BridgeTokensBySession =
        new(StringComparer.Ordinal);
    /// <summary>
    /// RequestLogoutForBridgeToken writes both pending maps with the same expiry, so a later check
    /// can match by session key or by bridge token.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTimeOffset> PendingLogoutRequestsBySession =
        new(StringComparer.Ordinal);
    private static readonly ConcurrentDictionary<string, DateTimeOffset> PendingLogoutRequestsByBridgeToken =
        new(StringComparer.Ordinal);
    private readonly ITokenParser _tokenParser;
    private readonly ITimeLimitedDataProtector _relayTokenProtector;

    public LogoutBridgeService(ITokenParser tokenParser, IDataProtectionProvider dataProtectionProvider)
    {
        _tokenParser = tokenParser ?? throw new ArgumentNullException(nameof(tokenParser));
        if (dataProtectionProvider == null)
        {
            throw new ArgumentNullException(nameof(dataProtectionProvider));
        }

        // The purpose string isolates these payloads: a protector created with another purpose
        // cannot unprotect them.
        _relayTokenProtector = dataProtectionProvider
            .CreateProtector("OAuthAgent.LogoutBridgeRelay")
            .ToTimeLimitedDataProtector();
    }

    /// <summary>
    /// Throws InvalidOperationException when all three tokens are blank, since no session key can
    /// be derived. For example, an identity token with a sid claim plus refresh and access tokens
    /// yields three keys ("sid:…", "refresh:…", "access:…"), and the new token is filed under each.
    /// </summary>
    public async Task<string> CreateBridgeTokenAsync(
        string accessToken,
        string refreshToken,
        string identityToken,
        string? effectiveAccessFingerprint = null)
    {
        PurgeExpiredTokens();

        var sessionKeys = await DeriveSessionKeysAsync(accessToken, refreshToken, identityToken);
        if (sessionKeys.Count == 0)
        {
            throw new InvalidOperationException("Unable to resolve logout bridge session.");
        }

        // 32 random bytes become 64 uppercase hex characters.
        var bridgeToken = Convert.ToHexString(
            System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        var record = new BridgeRecord(
            sessionKeys,
            DateTimeOffset.UtcNow.Add(BridgeTokenLifetime),
            await DeriveStableIdentityKeyAsync(identityToken),
            NormalizeValue(effectiveAccessFingerprint));
        BridgeTokens[bridgeToken] = record;

        foreach (var sessionKey in sessionKeys)
        {
            var tokenSet = BridgeTokensBySession.GetOrAdd(
                sessionKey,
                static _ => new ConcurrentDictionary<string, byte>(StringComparer.Ordinal));
            // The value 0 is only a placeholder for set membership.
            tokenSet[bridgeToken] = 0;
        }

        return bridgeToken;
    }

    /// <summary>
    /// Nothing is stored server-side; the returned token carries the session keys and the trimmed
    /// window id and logout request token. It is valid for five minutes.
    /// </summary>
    public async Task<string> CreateRelayTokenAsync(
        string accessToken,
        string refreshToken,
        string identityToken,
        string vcmWindowId,
        string logoutRequestToken)
    {
        if (string.IsNullOrWhiteSpace(vcmWindowId) || string.IsNullOrWhiteSpace(logoutRequestToken))
        {
            throw new InvalidOperationException("Unable to resolve logout relay context.");
        }

        var sessionKeys = await DeriveSessionKeysAsync(accessToken, refreshToken, identityToken);
        if (sessionKeys.Count == 0)
        {
            throw new InvalidOperationException("Unable to resolve logout relay session.");
        }

        var payload = System.Text.Json.JsonSerializer.Serialize(
            new RelayRecord
            {
                SessionKeys = sessionKeys.ToArray(),
                VcmWindowId = vcmWindowId.Trim(),
                LogoutRequestToken = logoutRequestToken.Trim(),
            });

        return _relayTokenProtector.Protect(payload, RelayTokenLifetime);
    }

    /// <summary>
    /// Does nothing when no session key can be derived. Otherwise it removes every bridge token
    /// linked to any derived key, along with the pending requests for those tokens and keys.
    /// </summary>
    public async Task InvalidateBridgeTokensAsync(string accessToken, string refreshToken, string identityToken)
    {
        PurgeExpiredTokens();

        var sessionKeys = await DeriveSessionKeysAsync(accessToken, refreshToken, identityToken);
        if (sessionKeys.Count == 0)
        {
            return;
        }

        var bridgeTokens = new HashSet<string>(StringComparer.Ordinal);
        foreach (var sessionKey in sessionKeys)
        {
            // Removing the whole set takes the key out of the index in one step. The HashSet
            // deduplicates tokens that were linked under several keys.
            if (BridgeTokensBySession.TryRemove(sessionKey, out var linkedTokens))
            {
                foreach (var bridgeToken in linkedTokens.Keys)
                {
                    bridgeTokens.Add(bridgeToken);
                }
            }
        }

        foreach (var bridgeToken in bridgeTokens)
        {
            // The record can already be gone, for example after a purge. RemoveBridgeToken accepts
            // null and then skips the per-key cleanup.
            BridgeTokens.TryGetValue(bridgeToken, out var record);
            RemoveBridgeToken(bridgeToken, record);
            PendingLogoutRequestsByBridgeToken.TryRemove(bridgeToken, out _);
        }

        // Session-level requests are cleared even for keys that had no linked bridge tokens.
        foreach (var sessionKey in sessionKeys)
        {
            PendingLogoutRequestsBySession.TryRemove(sessionKey, out _);
        }
    }

    /// <summary>
    /// Returns false for a blank, unknown or expired token; the lookup uses the token exactly as
    /// given, without trimming. On success, the token and every session key in its record get a
    /// pending logout that expires 12 hours from now.
    /// </summary>
    public bool RequestLogoutForBridgeToken(string bridgeToken)
    {
        if (string.IsNullOrWhiteSpace(bridgeToken))
        {
            return false;
        }

        PurgeExpiredTokens();

        if (!BridgeTokens.TryGetValue(bridgeToken, out var record))
        {
            return false;
        }

        // Checked again because the record can expire between the purge and this read.
        if (record.ExpiresAtUtc <= DateTimeOffset.UtcNow)
        {
            RemoveBridgeToken(bridgeToken, record);
            return false;
        }

        var expiresAt = DateTimeOffset.UtcNow.Add(PendingLogoutRequestLifetime);
        PendingLogoutRequestsByBridgeToken[bridgeToken] = expiresAt;
        foreach (var sessionKey in record.SessionKeys)
        {
            PendingLogoutRequestsBySession[sessionKey] = expiresAt;
        }

        return true;
    }

    public bool IsBridgeTokenLoggedIn(string bridgeToken)
    {
        return GetBridgeStatus(bridgeToken).IsLoggedIn;
    }

    /// <summary>
    /// Returns a default status (not logged in, null keys) for a blank, unknown or expired token.
    /// "Logged in" means only that the token exists and has not expired; pending logout requests
    /// are not considered.
    /// </summary>
    public LogoutBridgeStatus GetBridgeStatus(string bridgeToken)
    {
        if (string.IsNullOrWhiteSpace(bridgeToken))
        {
            return new LogoutBridgeStatus();
        }

        PurgeExpiredTokens();

        if (!BridgeTokens.TryGetValue(bridgeToken, out var record))
        {
            return new LogoutBridgeStatus();
        }

        if (record.ExpiresAtUtc <= DateTimeOffset.UtcNow)
        {
            RemoveBridgeToken(bridgeToken, record);
            return new LogoutBridgeStatus();
        }

        return new LogoutBridgeStatus
        {
            IsLoggedIn = true,
            StableIdentityKey = record.StableIdentityKey,
            EffectiveAccessFingerprint = record.EffectiveAccessFingerprint,
        };
    }

    /// <summary>
    /// Every failure returns false instead of throwing. Returns true only when the token unprotects
    /// within its lifetime, the payload has all fields, at least one session key overlaps the
    /// current ones, and the trimmed window id and logout request token match exactly.
    /// </summary>
    public async Task<bool> ValidateRelayTokenAsync(
        string relayToken,
        string accessToken,
        string refreshToken,
        string identityToken,
        string vcmWindowId,
        string logoutRequestToken)
    {
        if (string.IsNullOrWhiteSpace(relayToken) ||
            string.IsNullOrWhiteSpace(vcmWindowId) ||
            string.IsNullOrWhiteSpace(logoutRequestToken))
        {
            return false;
        }

        string? payload;
        try
        {
            // Unprotect throws on altered, foreign-purpose or expired input; the catch-all maps
            // that to false. The expiration out value is not used.
            payload = _relayTokenProtector.Unprotect(relayToken, out _);
        }
        catch
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(payload))
        {
            return false;
        }

        RelayRecord? relayRecord;
        try
        {
            relayRecord = System.Text.Json.JsonSerializer.Deserialize<RelayRecord>(payload);
        }
        catch
        {
            return false;
        }

        if (relayRecord?.SessionKeys == null ||
            relayRecord.SessionKeys.Length == 0 ||
            string.IsNullOrWhiteSpace(relayRecord.VcmWindowId) ||
            string.IsNullOrWhiteSpace(relayRecord.LogoutRequestToken))
        {
            return false;
        }

        var currentSessionKeys = await DeriveSessionKeysAsync(accessToken, refreshToken, identityToken);
        // One shared key is enough. For example, a relay issued with {sid:A, refresh:R1,
        // access:X1} still matches after a token refresh gives {sid:A, refresh:R2, access:X2}, via
        // sid:A.
        var hasMatchingSession = relayRecord.SessionKeys.Any(sessionKey => currentSessionKeys.Contains(sessionKey));

        return hasMatchingSession &&
               string.Equals(relayRecord.VcmWindowId, vcmWindowId.Trim(), StringComparison.Ordinal) &&
               string.Equals(relayRecord.LogoutRequestToken, logoutRequestToken.Trim(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns true on the first unexpired pending request, checking the supplied bridge tokens
    /// first and then the derived session keys. Expired entries it meets are removed.
    /// </summary>
    public async Task<bool> HasPendingLogoutRequestAsync(
        string accessToken,
        string refreshToken,
        string identityToken,
        IEnumerable<string> bridgeTokens)
    {
        PurgeExpiredTokens();

        foreach (var bridgeToken in NormalizeBridgeTokens(bridgeTokens))
        {
            if (PendingLogoutRequestsByBridgeToken.TryGetValue(bridgeToken, out var expiresAt))
            {
                if (expiresAt <= DateTimeOffset.UtcNow)
                {
                    PendingLogoutRequestsByBridgeToken.TryRemove(bridgeToken, out _);
                }
                else
                {
                    return true;
                }
            }
        }

        // Derived only after the bridge-token check, so identity parsing is skipped when a bridge
        // token already matched.
        var sessionKeys = await DeriveSessionKeysAsync(accessToken, refreshToken, identityToken);
        if (sessionKeys.Count == 0)
        {
            return false;
        }

        foreach (var sessionKey in sessionKeys)
        {
            if (PendingLogoutRequestsBySession.TryGetValue(sessionKey, out var expiresAt))
            {
                if (expiresAt <= DateTimeOffset.UtcNow)
                {
                    PendingLogoutRequestsBySession.TryRemove(sessionKey, out _);
                }
                else
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns up to three prefixed hashes, in identity, refresh, access order. Blank tokens add
    /// nothing, duplicates are dropped, and the list is empty when all three are blank.
    /// </summary>
    private async Task<IReadOnlyCollection<string>> DeriveSessionKeysAsync(
        string accessToken,
        string refreshToken,
        string identityToken)
    {
        var sessionKeys = new List<string>();
        AddSessionKey(sessionKeys, await DeriveStableIdentityKeyAsync(identityToken));
        AddSessionKey(sessionKeys, HashValue("refresh", refreshToken));
        AddSessionKey(sessionKeys, HashValue("access", accessToken));
        return sessionKeys;
    }

    private static void AddSessionKey(ICollection<string> sessionKeys, string? sessionKey)
    {
        if (string.IsNullOrWhiteSpace(sessionKey) || sessionKeys.Contains(sessionKey))
        {
            return;
        }

        sessionKeys.Add(sessionKey);
    }

    /// <summary>
    /// Returns null only for blank input. Prefers the sid claim, then sub joined with auth_time and
    /// iss. For example, sub "u1" with no auth_time and iss "i" hashes "u1||i". Otherwise it hashes
    /// the raw token.
    /// </summary>
    private async Task<string?> DeriveStableIdentityKeyAsync(string? identityToken)
    {
        if (string.IsNullOrWhiteSpace(identityToken))
        {
            return null;
        }

        try
        {
            var claims = await _tokenParser.ParseClaimsAsync(identityToken);
            var sid = GetClaimValue(claims, "sid");
            if (!string.IsNullOrWhiteSpace(sid))
            {
                return HashValue("sid", sid);
            }

            var sub = GetClaimValue(claims, "sub");
            if (!string.IsNullOrWhiteSpace(sub))
            {
                var authTime = GetClaimValue(claims, "auth_time") ?? string.Empty;
                var issuer = GetClaimValue(claims, "iss") ?? string.Empty;
                return HashValue("identity", string.Join("|", sub, authTime, issuer));
            }
        }
        catch
        {
        }

        // Reached when claim parsing throws (the exception is swallowed) or when neither sid nor
        // sub is present.
        return HashValue("identity-token", identityToken);
    }

    private static string? GetClaimValue(IEnumerable<Claim> claims, string claimType)
    {
        if (claims == null || string.IsNullOrWhiteSpace(claimType))
        {
            return null;
        }

        // Returns the first claim whose type matches case-insensitively; any later duplicates are
        // ignored.
        return claims.FirstOrDefault(claim => string.Equals(claim.Type, claimType, StringComparison.OrdinalIgnoreCase))
            ?.Value;
    }

    /// <summary>
    /// Returns null for blank input. Otherwise it gives the prefix, a colon and 64 uppercase hex
    /// characters of the SHA-256 of the trimmed UTF-8 value. The prefix keeps hashes of different
    /// token kinds distinct as strings.
    /// </summary>
    private static string? HashValue(string prefix, string? value)
    {
        var normalized = NormalizeValue(value);
        if (normalized == null)
        {
            return null;
        }

        var bytes = System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(normalized));
        return $"{prefix}:{Convert.ToHexString(bytes)}";
    }

    private static string? NormalizeValue(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Iterates over ToArray snapshots so entries can be removed during the loop. It scans every
    /// entry on each call, so the cost grows with the number of stored entries.
    /// </summary>
    private static void PurgeExpiredTokens()
    {
        var now = DateTimeOffset.UtcNow;

        foreach (var pair in BridgeTokens.ToArray())
        {
            if (pair.Value.ExpiresAtUtc <= now)
            {
                RemoveBridgeToken(pair.Key, pair.Value);
            }
        }

        foreach (var pair in PendingLogoutRequestsBySession.ToArray())
        {
            if (pair.Value <= now)
            {
                PendingLogoutRequestsBySession.TryRemove(pair.Key, out _);
            }
        }

        foreach (var pair in PendingLogoutRequestsByBridgeToken.ToArray())
        {
            if (pair.Value <= now)
            {
                PendingLogoutRequestsByBridgeToken.TryRemove(pair.Key, out _);
            }
        }
    }

    /// <summary>
    /// A lazy iterator that trims each token, skips blanks and drops duplicates after trimming; a
    /// null input yields nothing.
    /// </summary>
    private static IEnumerable<string> NormalizeBridgeTokens(IEnumerable<string> bridgeTokens)
    {
        if (bridgeTokens == null)
        {
            yield break;
        }

        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var bridgeToken in bridgeTokens)
        {
            if (string.IsNullOrWhiteSpace(bridgeToken))
            {
                continue;
            }

            var normalized = bridgeToken.Trim();
            if (seen.Add(normalized))
            {
                yield return normalized;
            }
        }
    }

    /// <summary>
    /// Also detaches the token from each session key's set and drops sets left empty, so the
    /// reverse index does not keep empty entries.
    /// </summary>
    private static void RemoveBridgeToken(string bridgeToken, BridgeRecord? record)
    {
        BridgeTokens.TryRemove(bridgeToken, out _);
        if (record?.SessionKeys == null || record.SessionKeys.Count == 0)
        {
            return;
        }

        foreach (var sessionKey in record.SessionKeys)
        {
            if (BridgeTokensBySession.TryGetValue(sessionKey, out var linkedTokens))
            {
                linkedTokens.TryRemove(bridgeToken, out _);
                if (linkedTokens.IsEmpty)
                {
                    BridgeTokensBySession.TryRemove(sessionKey, out _);
                }
            }
        }
    }

    /// <summary>
    /// An immutable snapshot; the session keys are copied into a new array.
    /// </summary>
    private sealed class BridgeRecord
    {
        public BridgeRecord(
            IEnumerable<string> sessionKeys,
            DateTimeOffset expiresAtUtc,
            string? stableIdentityKey,
            string? effectiveAccessFingerprint)
        {
            SessionKeys = (sessionKeys ?? Array.Empty<string>()).ToArray();
            ExpiresAtUtc = expiresAtUtc;
            StableIdentityKey = NormalizeValue(stableIdentityKey);
            EffectiveAccessFingerprint = NormalizeValue(effectiveAccessFingerprint);
        }

        public IReadOnlyCollection<string> SessionKeys { get; }
        public DateTimeOffset ExpiresAtUtc { get; }
        public string? StableIdentityKey { get; }
        public string? EffectiveAccessFingerprint { get; }
    }

    /// <summary>
    /// Mutable and fully nullable because it is the target of JSON deserialization;
    /// ValidateRelayTokenAsync checks the fields afterwards.
    /// </summary>
    private sealed class RelayRecord
    {
        public string[]? SessionKeys { get; set; }
        public string? VcmWindowId { get; set; }
        public string? LogoutRequestToken { get; set; }
    }
}
