using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Http;

namespace Predictor.Api.Services;

/// <summary>
/// Implementation of audit context service that extracts information from HttpContext
/// </summary>
public class AuditContextService : IAuditContextService
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public AuditContextService(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Gets the current username from JWT claims or returns "Unknown"
    /// </summary>
    public string GetCurrentUsername()
    {
        var context = _httpContextAccessor.HttpContext;
        if (context?.User?.Identity?.IsAuthenticated == true)
        {
            // Try different claim types that might contain username
            return context.User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value ??
                   context.User.FindFirst("name")?.Value ??
                   context.User.FindFirst("preferred_username")?.Value ??
                   context.User.FindFirst("sub")?.Value ??
                   "Unknown";
        }
        return "Unknown";
    }

    /// <summary>
    /// Gets the current client ID from JWT claims or returns "Unknown"
    /// </summary>
    public string GetCurrentClientId()
    {
        var context = _httpContextAccessor.HttpContext;
        if (context?.User?.Identity?.IsAuthenticated == true)
        {
            return context.User.FindFirst("client_id")?.Value ?? "Unknown";
        }
        return "Unknown";
    }

    /// <summary>
    /// Gets the remote IP address from HTTP context
    /// </summary>
    public string GetRemoteIpAddress()
    {
        var context = _httpContextAccessor.HttpContext;
        if (context != null)
        {
            // Check for X-Forwarded-For header first, only when the connection comes from a local proxy
            var connectionIp = context.Connection.RemoteIpAddress;
            var forwardedFor = connectionIp != null && IPAddress.IsLoopback(connectionIp)
                ? context.Request.Headers["X-Forwarded-For"].LastOrDefault()
                : null;
            if (!string.IsNullOrEmpty(forwardedFor))
            {
                // X-Forwarded-For can contain multiple IPs, take the one appended by the proxy
                return forwardedFor.Split(',').LastOrDefault()?.Trim() ?? "Unknown";
            }

            // Fall back to connection remote IP address
            return context.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        }
        return "Unknown";
    }

    /// <summary>
    /// Determines endpoint type based on user agent or request patterns
    /// </summary>
    public string GetEndpointType()
    {
        var context = _httpContextAccessor.HttpContext;
        if (context != null)
        {
            var userAgent = context.Request.Headers["User-Agent"].FirstOrDefault();
            var referer = context.Request.Headers["Referer"].FirstOrDefault();
            
            // Common UI indicators: a browser user agent or a referring page
            if ((!string.IsNullOrEmpty(userAgent) && userAgent.Contains("Mozilla")) || 
                !string.IsNullOrEmpty(referer))
            {
                return "UI";
            }
        }
        
        // Default to API if we can't determine
        return "API";
    }
}
