/*
 * Reads the entry assembly's informational version, drops any "+" suffix (so "1.2.3+abc" becomes
 * "1.2.3"), and falls back to 0.0.
 */
using System.Reflection;

namespace Core.Configuration;

public static class ApplicationVersion {

    public static Version GetVersion() {

        var attr = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion?.Split('+')[0];

        if (string.IsNullOrEmpty(attr) || !Version.TryParse(attr, out var version)) {
            return new Version();
        }

        return version;
    }

}
