using Shared.Models;

namespace Shared.Extensions;

/// <summary>
/// What kind of system the engine's type and platform describe: VMware hosts are physical systems
/// on a "vmware"/"vmware_host" platform, clusters are on "vmware_cluster", guests and LPARs are
/// virtual, and cloud systems are the clouds and their instances.
/// </summary>
public static class SystemExtensions
{
    public static bool IsClusterSystem(this ISystem system) =>
        string.Equals(system.Platform, "vmware_cluster", StringComparison.OrdinalIgnoreCase);

    public static bool IsHostSystem(this ISystem system) =>
        system.Type == SystemType.Physical
        && (string.Equals(system.Platform, "vmware", StringComparison.OrdinalIgnoreCase)
            || string.Equals(system.Platform, "vmware_host", StringComparison.OrdinalIgnoreCase));

    public static bool IsVirtualSystem(this ISystem system) =>
        system.Type == SystemType.Vm || (system.Type == SystemType.Virtual && !system.IsClusterSystem());

    public static bool IsCloudSystem(this ISystem system) =>
        system.Type is SystemType.Cloud or SystemType.Instance;

    public static bool IsAzureCloudSystem(this ISystem system) =>
        system.IsCloudSystem() && (system.Platform?.StartsWith("azure", StringComparison.OrdinalIgnoreCase) ?? false);
}
