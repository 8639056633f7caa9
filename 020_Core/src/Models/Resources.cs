/*
 * Names API resource identifiers as constants, each a lowercase service name followed by ".api".
 */
namespace Core.Models;

public static class Resources
{
    public const string AuthenticationApi = "authentication.api";

    public const string AdviserApi = "adviser.api";

    public const string CapacityPlansApi = "capacityplans.api";

    public const string MetricsApi = "metrics.api";

    public const string HreApi = "hre.api";

    public const string CollectorsApi = "collectors.api";
}
