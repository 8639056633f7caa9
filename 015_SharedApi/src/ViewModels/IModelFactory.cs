using ISortParameters = Core.Api.Controllers.Query.ISortParameters;
using Core.Sorting;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels.Configuration;
using Shared.Models;
using Shared.Models.Status;
using Shared.Services.Constraints;
using System.Collections.Generic;

namespace Shared.Api.ViewModels
{
    /// <summary>
    /// Registered as scoped in AddSharedApi. The Create and Parse overloads differ only in
    /// parameter types, so a bare null argument can make a call ambiguous.
    /// </summary>
    public interface IModelFactory
    {
        /// <summary>
        /// Create a collection of <see cref="DataSourceViewModel"/> from a <paramref name="dataSources"/>.
        /// </summary>
        /// <param name="dataSources">The <see cref="DataSourceList"/> to convert.</param>
        /// <param name="parameters">The query string parameters.</param>
        /// <returns>The collection of <see cref="DataSourceViewModel"/>.</returns>
        Hal.ResourceCollection<DataSourceViewModel> Create(DataSourceList dataSources, DataSourceParameters parameters);

        /// <summary>
        /// Create a <see cref="DataSourceViewModel"/> from a <paramref name="dataSource"/>.
        /// </summary>
        /// <param name="dataSource">The <see cref="DataSource"/> to convert.</param>
        /// <param name="parameters">The query string parameters.</param>
        /// <returns>The <see cref="DataSourceViewModel"/>.</returns>
        DataSourceViewModel Create(DataSource dataSource, DataSourceParameters parameters = null);

        /// <summary>
        /// Create a <see cref="DataSourceStatusViewModel"/> from a <paramref name="status"/>.
        /// </summary>
        /// <param name="status">The <see cref="DataSourceStatuses"/> to convert.</param>
        /// <returns>The <see cref="DataSourceStatusViewModel"/>.</returns>
        DataSourceStatusViewModel Create(DataSourceStatuses status, string datasourceName);

        /// <summary>
        /// Parse the license key.
        /// </summary>
        /// <param name="viewModel">View model containing license key.</param>
        /// <returns>Parsed license key.</returns>
        string Parse(LicenseKeyViewModel viewModel);

        /// <summary>
        /// Parses the <see cref="ISortParameters"/> into a <see cref="SortingConstraints"/>.
        /// </summary>
        /// <param name="parameters">The <see cref="ISortParameters"/>to convert.</param>
        /// <returns>The <see cref="SortingConstraints"/>.</returns>
        SortingConstraints Parse(ISortParameters parameters);

        /// <summary>
        /// Turns route values and query parameters into constraints for one metric in a named group
        /// of the system.
        /// </summary>
        GetMetricDataConstraints Parse(string systemId, string groupName, string metricName, GetMetricDataParameters parameters);

        /// <summary>
        /// Same inputs as the metric overload, plus a single named resource.
        /// </summary>
        GetResourceDataConstraints Parse(string systemId, string groupName, string metricName, string resourceName, GetMetricDataParameters parameters);

        /// <summary>
        /// Takes GetResourcesParameters, which has no IntervalSize.
        /// </summary>
        GetResourcesConstraints Parse(string systemId, string groupName, string metricName, GetResourcesParameters parameters);

        /// <summary>
        /// The count is a separate argument and is not part of GetMetricDataParameters.
        /// </summary>
        GetMetricDataConstraints ParseTopN(string systemId, string groupName, string metricName, int topCount, GetMetricDataParameters parameters);

        /// <summary>
        /// The count is a separate argument and is not part of GetMetricDataParameters.
        /// </summary>
        GetMetricDataConstraints ParseBottomN(string systemId, string groupName, string metricName, int bottomCount, GetMetricDataParameters parameters);

        /// <summary>
        /// Builds a HAL collection from service overviews.
        /// </summary>
        Hal.ResourceCollection<ServiceViewModel> Create(IEnumerable<ServiceOverview> services);

        ServiceDetailViewModel Create(Service service);

        LicenseStatusViewModel Create(LicenseStatus license);
    }
}
