using System.Collections.Generic;
using Hal;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// Describes DataSourceListViewModel
    /// </summary>
    public class DataSourceListViewModel : ResourceCollection<DataSourceViewModel>
    {
        /// <summary>
        /// Carries AdminUrl and DashboardsUrl at list level, alongside the data sources.
        /// resourceName is passed to the base collection.
        /// </summary>
        public DataSourceListViewModel(string resourceName, IEnumerable<DataSourceViewModel> resources)
            : base(resourceName, resources)
        {
        }

        /// <summary>
        /// IP or FQDN of datasource and admin site.
        /// </summary>
        public string AdminUrl { get; set; }

        /// <summary>
        /// Dashboards site url.
        /// </summary>
        public string DashboardsUrl { get; set; }
    }
}
