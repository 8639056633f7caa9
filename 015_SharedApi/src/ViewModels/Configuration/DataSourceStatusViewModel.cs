using System.Collections.Generic;
using Shared.Models.Status;
using Hal;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// Status of datasource.
    /// </summary>
    public class DataSourceStatusViewModel : Resource
    {
        /// <summary>
        /// Status of datasource.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DataSourceStatus Status { get; set; } = DataSourceStatus.Ok;

        /// <summary>
        /// List of datasource host status.
        /// </summary>
        public ICollection<DataSourceHostStatusViewModel> HostStatuses { get; set; }
    }
}
