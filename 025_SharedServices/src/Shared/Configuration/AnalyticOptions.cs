namespace Shared.Configuration;

/// <summary>
/// Where the analytic engine is reached: the request queue (one reply), the control topic (one reply
/// from each of AnalyticServiceHosts) and how long to wait for those replies.
/// </summary>
public class AnalyticOptions
{
    public string AnalyticRequestQueue { get; set; } = "analytic.requests";
    public string AnalyticControlTopic { get; set; } = "analytic.control";
    public int AnalyticServiceHosts { get; set; } = 1;

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public int AnalyticStatusTimeout { get; set; } = 10_000;
}

/// <summary>
/// The "Cache" settings; the same section configures the system cache's memory cache.
/// </summary>
public class CacheOptions
{
}
