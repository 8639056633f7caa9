/*
 * Declares the overloads that turn service results into HAL-ready view models for the metrics
 * controllers. Every method is named Create, so the compiler picks an overload from the argument
 * types. Callers pass along the system id and, where relevant, the group, metric or resource names
 * and the request parameters.
 */
using System.Collections.Generic;
using Hal;
using Metrics.Api.Controllers.Query;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels.Metrics;
using MetricGroupParameters = Metrics.Api.Controllers.Query.GetMetricGroupParameters;
using ResourceViewModel = Shared.Api.ViewModels.ResourceViewModel;

namespace Metrics.Api.ViewModels
{
    public interface IModelFactory
    {
        GroupDetailsViewModel Create(Shared.Models.Metrics.MetricGroup group, string systemId);
        ResourceCollection<GroupViewModel> Create(IEnumerable<global::Metrics.Models.MetricGroupDetail> groups, string systemId, MetricGroupParameters parameters);
        /// <summary>
        /// MetricsController passes a list of metrics here for its group listing.
        /// </summary>
        ResourceCollection<global::Metrics.Api.ViewModels.Metrics.MetricViewModel> Create(IEnumerable<Shared.Models.Metrics.IMetric> metrics, string systemId, string groupName);
        /// <summary>
        /// topN and botN default to null; MetricsController passes neither for plain data, count
        /// positionally for top N, and count by name as botN for bottom N.
        /// </summary>
        MetricDataViewModel Create(Shared.Models.Metrics.IMetricData metric, string systemId, string groupName, GetMetricDataParameters parameters, int? topN = null, int? botN = null);
        /// <summary>
        /// Used by ResourcesController for a single resource's data; the extra resourceName
        /// distinguishes this overload from the one above.
        /// </summary>
        MetricDataViewModel Create(Shared.Models.Metrics.IMetricData metric, string systemId, string groupName, string resourceName, GetMetricDataParameters parameters);
        /// <summary>
        /// Used by ResourcesController's list action together with the same parameters it parsed
        /// into constraints.
        /// </summary>
        ResourceCollection<ResourceViewModel> Create(IEnumerable<Shared.Models.Resource> resources, string systemId, string group, string metric, GetResourcesParameters parameters);
        ResourceCollection<global::Metrics.Api.ViewModels.Metrics.MetricGroupDataAvailabilityViewModel> Create(IEnumerable<global::Metrics.Models.MetricGroupAvailability> availability, string systemId);
        global::Metrics.Api.ViewModels.Metrics.DataAvailabilityViewModel Create(global::Metrics.Models.MetricGroupAvailability availability, string systemId, string groupName);
        global::Metrics.Api.ViewModels.Metrics.HighResolutionCalendarViewModel Create(global::Metrics.Models.HighResolutionCalendar metric, string systemId);
    }
}
