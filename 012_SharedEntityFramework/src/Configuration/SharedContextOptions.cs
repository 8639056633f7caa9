using Core.EntityFramework.Configuration;

namespace Shared.EntityFramework.Configuration
{
    /// <summary>
    /// Schema defaults to "vcm" and applies only while nothing sets it.
    /// </summary>
    public class SharedContextOptions : IDbContextOptions
    {
        /// <summary>
        /// Schema to use when provisioning persistance. Defaults to "vcm"
        /// </summary>
        public string Schema { get; set; } = "vcm";
    }
}
