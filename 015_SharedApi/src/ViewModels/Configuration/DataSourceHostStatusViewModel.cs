using Core.Serialization;
using Shared.Models.Status;
using Newtonsoft.Json;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// Status of data Source on host.
    /// </summary>
    public class DataSourceHostStatusViewModel
    {
        /// <summary>
        /// Status of datasource on host.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DataSourceStatus Status { get; set; } = DataSourceStatus.Ok;

        /// <summary>
        /// Host address.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Admin site url.
        /// </summary>
        public string AdminUrl { get; set; }

        /// <summary>
        /// Dashboards site url.
        /// </summary>
        public string DashboardsUrl { get; set; }

        /// <summary>
        /// Is this host a primary data source.
        /// </summary>
        public bool IsPrimary { get; set; }
    }
}
