// Stand-in for the product's own licence library (not served): the members that the project calls.
// Like a licence server stand-in, it refuses every key: each key reads as a licence of type Error
// that is not valid, so the callers' invalid-licence paths run. No key is ever accepted.
using System.Security.Cryptography;
using System.Text;

namespace BrareRa.Licensing;

/// <summary>The kind of licence a key holds.</summary>
public enum LicenseType
{
    Error,
    Permanent,
    Trial,
}

/// <summary>A licence read from a key.</summary>
public class License
{
    public LicenseType LicenseType { get; init; }
    public bool IsValid { get; init; }
    public bool IsExpired { get; init; }
    public DateTimeOffset? ExpirationDate { get; init; }
    public bool IsDataCollectionEnabled { get; init; }
    public bool IsVCMEnterprise { get; init; }
    public int SystemCount { get; init; }
    public bool IsUnlimitedSystems { get; init; }
}

/// <summary>Reads licences from keys.</summary>
public interface ILicenseService
{
    License GetCapacityManagementLicense(string key);

    string GetSystemHardwareId();
}

/// <summary>Refuses every key; the hardware id is a hash of this machine's id.</summary>
public class LicenseService : ILicenseService
{
    public License GetCapacityManagementLicense(string key) => new() { LicenseType = LicenseType.Error };

    public string GetSystemHardwareId()
    {
        var machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machineId)))[..32];
    }
}

/// <summary>A key that decodes to a licence that is not valid.</summary>
public class InvalidLicenseException(string message, License license) : Exception(message)
{
    public License License { get; } = license;
}

/// <summary>A key that cannot be decoded.</summary>
public class InvalidKeyException(string message) : Exception(message);
