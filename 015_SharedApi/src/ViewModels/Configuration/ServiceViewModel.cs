using Hal;
using Newtonsoft.Json;
using Core.Attributes;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// <para>
    /// This view model provides a representation of a service that uses synchronization.
    /// </para>
    /// </summary>
    public class ServiceViewModel : Resource
    {
        /// <summary>
        /// Gets or sets the service name.
        /// </summary>
        [JsonProperty("Name")]
        [Sanitize]
        public string ServiceName
        {
            // JSON clients see this as "Name", so renaming the property leaves the wire format
            // unchanged.
            get;
            set;
        }
    }
}
