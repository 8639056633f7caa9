namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// Request body holding a single license key string.
    /// </summary>
    public class LicenseKeyViewModel
    {
        /// <summary>
        /// License validation key.
        /// </summary>
        public string LicenseKey { get; set; }
    }
}
