using Hal;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// The saved licence key.
    /// </summary>
    public class LicenseKeyViewModel : Resource
    {
        public string LicenseKey { get; set; }
    }

    /// <summary>
    /// This server's hardware id, which a licence key is made for.
    /// </summary>
    public class LicenseHardwareIdViewModel : Resource
    {
        public string HardwareId { get; set; }
    }

    /// <summary>
    /// A refused licence key: why, and the licence it read as.
    /// </summary>
    public class InvalidLicenseErrorViewModel : Core.Api.ViewModels.ErrorViewModel
    {
        public InvalidLicenseErrorViewModel(BrareRa.Licensing.InvalidLicenseException exception)
        {
            Message = exception.Message;
            LicenseType = exception.License?.LicenseType.ToString();
        }

        public string LicenseType { get; set; }
    }
}
