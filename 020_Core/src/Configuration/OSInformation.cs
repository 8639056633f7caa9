/*
 * Reports whether the current process runs on Windows, Linux or macOS, each a direct
 * RuntimeInformation platform check.
 */
using System.Runtime.InteropServices;

namespace Core.Configuration;

public static class OSInformation
{

    public static bool IsWindows()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }

    public static bool IsLinux()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    }

    public static bool IsMacOS()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    }

}
