/*
 * Turns an audit event into a structured Serilog record, filling gaps from the current HTTP
 * request, masking the client IP and redacting sensitive detail keys. LogEventAsync builds a
 * private AuditEntry through CreateAuditEntry, which draws the user, session and address from the
 * request context. It then picks a level from the event type and success flag, attaches the
 * entry's fields as log properties and writes one record with an empty message template. Any
 * failure while auditing goes to the system logger instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using Serilog;
using System.Security.Cryptography;
using System.Text;
using MideNo.Extensions.Logging.Models;

namespace MideNo.Extensions.Logging.Services;

public class SerilogAuditService : IAuditService
{
    private readonly Microsoft.Extensions.Logging.ILogger<SerilogAuditService> _systemLogger;
    private readonly AuditOptions _options;
    private readonly Serilog.ILogger _auditLogger;
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// Only options is required. The accessor and system logger may be null, and every use of them
    /// goes through null-conditional access.
    /// </summary>
    public SerilogAuditService(IOptions<AuditOptions> options, IHttpContextAccessor httpContextAccessor, Microsoft.Extensions.Logging.ILogger<SerilogAuditService> systemLogger)
    {
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _httpContextAccessor = httpContextAccessor;
        _systemLogger = systemLogger;

        // Takes the global Serilog logger as it stands at construction and tags its records with
        // SourceContext "AuditLog" so sinks can route them apart.
        _auditLogger = Log.ForContext("SourceContext", "AuditLog");
    }

    public async Task LogEventAsync(AuditEvent auditEvent)
    {
        // A disabled service or null event is a silent no-op.
        if (!_options.Enabled || auditEvent == null)
        {
            return;
        }

        try
        {
            var auditEntry = CreateAuditEntry(auditEvent);
            var logLevel = DetermineLogLevel(auditEntry);

            // Each ForContext adds one named property. The record's content lives in these
            // properties, not in the template. A null message becomes an empty string and a null
            // address becomes "unknown".
            var logger = _auditLogger
                .ForContext("message", auditEntry.Message ?? String.Empty)
                .ForContext("status", auditEntry.Success ? "success" : "failure")
                .ForContext("componentName", auditEntry.ComponentName)
                .ForContext("eventType", auditEntry.EventType)
                .ForContext("userId", auditEntry.UserId)
                .ForContext("source", auditEntry.ClientIP ?? "unknown")
                .ForContext("timeStamp", auditEntry.Timestamp)
                ;

            switch (logLevel)
            {
                case Microsoft.Extensions.Logging.LogLevel.Debug:
                    logger.Debug(string.Empty);
                    break;
                case Microsoft.Extensions.Logging.LogLevel.Warning:
                    logger.Warning(string.Empty);
                    break;
                case Microsoft.Extensions.Logging.LogLevel.Error:
                    logger.Error(string.Empty);
                    break;
                default:
                    logger.Information(string.Empty);
                    break;
            }

            // Nothing is awaited on the write path, so the task completes synchronously once the
            // record is written.
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _systemLogger?.LogError(ex, "Failed to write audit log");
        }
    }

    private AuditEntry CreateAuditEntry(AuditEvent auditEvent)
    {
        // Outside a request there is no HttpContext. The helpers below then fall back to
        // "unknown", a random anonymous session ID, or "system" for the user.
        var context = _httpContextAccessor?.HttpContext;

        return new AuditEntry
        {
            Timestamp = DateTime.UtcNow,
            EventType = auditEvent.EventType ?? "Unknown",
            ClientIP = auditEvent.ClientIP ?? GetAnonymizedIpAddress(context!),
            ComponentName = auditEvent.ComponentName ?? "Unknown",
            UserId = auditEvent.UserId ?? GetCurrentUserId(context) ?? "system",
            SessionId = auditEvent.SessionId ?? GetSessionId(context),            
            Success = auditEvent.Success,
            Message = auditEvent.Message,
            Details = SanitizeDetails(auditEvent.Details)
        };
    }

    /// <summary>
    /// Rules are checked in order. "DebugLoginFail" yields Debug even when it fails, a successful
    /// "UserLogin" yields Information, a failed "UserLogin" yields Warning, and a failed
    /// "OrderCreate" yields Error.
    /// </summary>
    private Microsoft.Extensions.Logging.LogLevel DetermineLogLevel(AuditEntry auditEntry)
    {
        if (auditEntry.EventType?.Contains("Debug", StringComparison.OrdinalIgnoreCase) == true)
        {
            return Microsoft.Extensions.Logging.LogLevel.Debug;
        }

        if (auditEntry.Success)
        {
            return Microsoft.Extensions.Logging.LogLevel.Information;
        }

        if (auditEntry.EventType?.Contains("Login", StringComparison.OrdinalIgnoreCase) == true ||
            auditEntry.EventType?.Contains("Logout", StringComparison.OrdinalIgnoreCase) == true)
        {
            return Microsoft.Extensions.Logging.LogLevel.Warning;
        }

        return Microsoft.Extensions.Logging.LogLevel.Error;
    }

    /// <summary>
    /// The salt and the UTC date in yyyyMMdd form are mixed in, so one user ID maps to the same
    /// token for a whole UTC day and to a different one the next day. Base64 of the 32-byte hash is
    /// 44 characters, so the Min always yields 12.
    /// </summary>
    private string HashUserId(string userId)
    {
        if (string.IsNullOrEmpty(userId))
            return "anonymous";

        try
        {
            using var sha256 = SHA256.Create();
            var salt = GetHashSalt();
            var saltedInput = userId + salt + DateTime.UtcNow.Date.ToString("yyyyMMdd");
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(saltedInput));
            return "usr_" + Convert.ToBase64String(hashBytes).Substring(0, Math.Min(12, Convert.ToBase64String(hashBytes).Length));
        }
        catch
        {
            // If hashing throws, a random 12-hex-character token is returned, which no longer
            // matches across calls.
            return "usr_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }
    }

    private string GetAnonymizedIpAddress(HttpContext context)
    {
        if (context?.Connection?.RemoteIpAddress == null)
            return "unknown";

        try
        {
            var remoteAddress = context.Connection.RemoteIpAddress.ToString();
            if (System.Net.IPAddress.TryParse(remoteAddress, out var address))
            {
                // An IPv4 client on a dual-mode socket is masked as the IPv4 address it is.
                if (address.IsIPv4MappedToIPv6)
                    address = address.MapToIPv4();
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    var parts = address.ToString().Split('.');
                    if (parts.Length == 4)
                        return $"{parts[0]}.{parts[1]}.{parts[2]}.***";
                }
                else if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    var bytes = address.GetAddressBytes();
                    // Rebuilds the eight 16-bit groups from the 16 bytes in lowercase hex without
                    // leading zeros and keeps the first four. For example, 2001:0db8:85a3:0000:…
                    // becomes "2001:db8:85a3:0:***".
                    var parts = Enumerable.Range(0, bytes.Length / 2)
                        .Select(i => ((bytes[2 * i] << 8) | bytes[2 * i + 1]).ToString("x"))
                        .ToArray();
                    if (parts.Length >= 4)
                        return $"{string.Join(":", parts.Take(4))}:***";
                }
            }
            // Reached for parse failures and for address families other than IPv4 or IPv6.
            return "masked";
        }
        catch(Exception ex)
        {
            _systemLogger?.LogWarning(ex, "Failed to anonymize IP address");
            return "unknown";
        }
    }

    private string HashUserAgent(string userAgent)
    {
        if (string.IsNullOrEmpty(userAgent))
            return "unknown";

        try
        {
            using var sha256 = SHA256.Create();
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(userAgent));
            // Unsalted, so the same user agent always gives the same "ua_" plus 8 Base64
            // characters.
            return "ua_" + Convert.ToBase64String(hashBytes).Substring(0, Math.Min(8, Convert.ToBase64String(hashBytes).Length));
        }
        catch(Exception ex)
        {
            _systemLogger?.LogWarning(ex, "Failed to hash user agent");
            return "ua_unknown";
        }
    }

    private string GetSessionId(HttpContext context)
    {
        try
        {
            // Reading Session throws when session support is not configured for the app. The catch
            // covers that case with the same anonymous fallback used for a missing session.
            var sessionId = context?.Session?.Id;
            return sessionId ?? GenerateAnonymousSessionId();
        }
        catch (Exception)
        {
            return GenerateAnonymousSessionId();
        }
    }

    private string GetUserAgent(HttpContext context)
    {
        try
        {
            // A missing header gives an empty string, not null. Only a missing context or request
            // yields null.
            return context?.Request?.Headers["User-Agent"].ToString();
        }
        catch (Exception)
        {
            return null;
        }
    }

    private string GenerateAnonymousSessionId()
    {
        // 12 hex characters from a new GUID, so every call gives a different ID.
        return "anon_" + Guid.NewGuid().ToString("N").Substring(0, 12);
    }

    private Dictionary<string, object> SanitizeDetails(Dictionary<string, object> details)
    {
        if (details == null)
            return new Dictionary<string, object>();

        var sanitized = new Dictionary<string, object>();
        var piiFields = GetPiiFields();
        var sensitiveFields = GetSensitiveFields();

        foreach (var kvp in details)
        {
            // Matching is a case-insensitive substring test on the key. "userName" and "author"
            // are both redacted through "name" and "auth". Values are never inspected, so nested
            // data under an allowed key passes through unchanged.
            var key = kvp.Key?.ToLowerInvariant() ?? string.Empty;

            if (piiFields.Any(field => key.Contains(field)) ||
                sensitiveFields.Any(field => key.Contains(field)))
            {
                // The original key casing is kept and only the value is replaced.
                sanitized[kvp.Key] = "[REDACTED]";
            }
            else
            {
                sanitized[kvp.Key] = kvp.Value;
            }
        }

        return sanitized;
    }

    private string[] GetPiiFields()
    {
        return new[]
        {
        "email", "firstname", "lastname", "phonenumber", "address", "ssn", "name", "phone"
    };
    }

    private string[] GetSensitiveFields()
    {
        return new[]
        {
        "password", "secret", "token", "key", "credential", "auth", "bearer", "signature"
    };
    }

    private string GetCurrentUserId(HttpContext context)
    {
        try
        {
            // Tries the "sub" claim first, then the standard name-identifier claim type, then the
            // identity name. If all are null, CreateAuditEntry uses "system".
            return context?.User?.FindFirst("sub")?.Value ??
                   context?.User?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value ??
                   context?.User?.Identity?.Name;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private string GetHashSalt()
    {
        // Falls back to a fixed string when no salt is configured.
        return _options.HashSalt ?? "<audit-hash-salt>";
    }

    /// <summary>
    /// Holds the resolved values for one event after defaults and sanitizing are applied.
    /// </summary>
    private class AuditEntry
    {
        public DateTime Timestamp { get; set; }
        public string EventType { get; set; }
        public string ClientIP { get; set; }
        public string ComponentName { get; set; }
        public string UserId { get; set; }
        public string SessionId { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public Dictionary<string, object> Details { get; set; }
    }
}
