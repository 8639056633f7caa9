/*
 * Turns domain objects into HAL view models and turns request query values into constraint objects
 * for the service layer. The data source, status, service and license models get their links from
 * named routes through the URL helper. The admin and dashboards URLs of a data source list come
 * from the link service. Services and license status are mapped with AutoMapper, and a self link
 * is added after mapping. The three metric Parse overloads check their input in the same way, and
 * ParseTopN and ParseBottomN reuse the metric overload, then set one extra field.
 */
using AutoMapper;
using Hal;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Shared.Api.Controllers.Query;
using Shared.Api.Services;
using Shared.Api.ViewModels.Configuration;
using Shared.Models;
using Shared.Models.Status;
using Shared.Services.Constraints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Api.ViewModels
{
    /// <summary>
    /// Holds no state beyond the three dependencies injected at construction, so one instance can
    /// serve many calls in the same request.
    /// </summary>
    public class ModelFactory : IModelFactory
    {
        #region Constructors

        /// <summary>
        /// Each dependency is checked here so that later link and mapping calls never meet a null
        /// collaborator.
        /// </summary>
        public ModelFactory(IUrlHelper urlHelper, IForwardedHeadersLinkService linkService, IMapper mapper)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
            _linkService = linkService ?? throw new ArgumentNullException(nameof(linkService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        #endregion Constructors

        #region Methods

        public ResourceCollection<DataSourceViewModel> Create(DataSourceList dataSources, DataSourceParameters parameters)
        {
            if (dataSources == null)
            {
                throw new ArgumentNullException(nameof(dataSources));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Each element is converted by the single data source overload with the same
            // parameters, so every item's self link carries the same include value as the
            // collection link.
            return new DataSourceListViewModel("DataSources", dataSources.Select(x => Create(x, parameters)).ToList())
            {
                // These two URLs come from the link service rather than the route helper, since
                // they point at the analytic service and not at this API's routes.
                AdminUrl = _linkService.CreateLinkForAnalyticService(dataSources.AdminUri),
                DashboardsUrl = _linkService.CreateLinkForAnalyticService(dataSources.DashboardsUri),
                Links = { new Link(_urlHelper.Link("Shared.GetDataSources", new { controller = "DataSources", include = parameters.Include }), "self") }
            };
        }

        /// <summary>
        /// Parameters may be null here; then the include value in the self link is null.
        /// </summary>
        public DataSourceViewModel Create(DataSource dataSource, DataSourceParameters parameters = null)
        {
            if (dataSource == null)
                throw new ArgumentNullException(nameof(dataSource));

            var viewModel = new DataSourceViewModel
            {
                Name = dataSource.Name,
                Module = dataSource.Module,
                ObjectsCount = dataSource.ObjectsCount
            };

            // The status view model is built only when the source reports a status; otherwise
            // Status stays null, while the Status link is still added below.
            viewModel.Status = dataSource.Status != null ? Create(dataSource, dataSource.Name) : null;

            // The self link and the status link use different route names, and the status link
            // never carries include.
            viewModel.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Shared.GetDataSourceByName", new { controller = "DataSources", dataSource.Name, include = parameters?.Include }), "self"),
                
                new Link(_urlHelper.Link("Shared.GetDataSourceStatus", new { controller = "DataSources", name = dataSource.Name }), "Status")
            };

            return viewModel;
        }

        /// <summary>
        /// Converts one host's status; a missing host status is shown as Down instead of null, and
        /// missing URLs stay null rather than empty strings.
        /// </summary>
        private DataSourceHostStatusViewModel Create(DataSourceHostStatus status)
        {
            return new DataSourceHostStatusViewModel
            {
                Host = status.Host,
                IsPrimary = status.IsPrimary,
                AdminUrl = status.AdminUrl?.ToString(),
                DashboardsUrl = status.DashboardsUrl?.ToString(),
                Status = status.Status ?? DataSourceStatus.Down,
            };
        }

        /// <summary>
        /// A missing overall status also falls back to Down. HostStatuses is enumerated directly,
        /// so it must not be null.
        /// </summary>
        public DataSourceStatusViewModel Create(DataSourceStatuses status, string datasourceName)
        {
            return new DataSourceStatusViewModel
            {
                Status = status.Status ?? DataSourceStatus.Down,
                HostStatuses = status.HostStatuses.Select(Create).ToList(),
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("Shared.GetDataSourceStatus", new { controller = "DataSources", name = datasourceName }), "self"),
                },
            };
        }

        /// <summary>
        /// Builds constraints for a metric data query from route values and query parameters, in
        /// the form expected by the service layer.
        /// </summary>
        public GetMetricDataConstraints Parse(string systemId, string groupName, string metricName, GetMetricDataParameters parameters)
        {
            // Null and empty strings are both rejected with ArgumentNullException, so an empty
            // route segment fails the same way as a missing one.
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            if (string.IsNullOrEmpty(metricName))
            {
                throw new ArgumentNullException(nameof(metricName));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Without a Back value, both StartTime and EndTime are required. When Back is set,
            // either or both may be absent. The exception names the missing property, for example
            // "StartTime".
            if (parameters.Back == null)
            {
                if (parameters.StartTime == null)
                    throw new ArgumentNullException(nameof(parameters.StartTime));
            }
            if (parameters.Back == null)
            {
                if (parameters.EndTime == null)
                    throw new ArgumentNullException(nameof(parameters.EndTime));
            }

            // Back and IntervalSize are copied unchanged, whatever they hold; Interval is filled
            // in below only when it can be built.
            GetMetricDataConstraints constraints = new GetMetricDataConstraints()
            {
                SystemId = systemId,
                GroupName = groupName,
                MetricName = metricName,
                Back = parameters.Back,
                IntervalSize = parameters.IntervalSize
            };
            // An interval is built only when both ends are present; if just one is given alongside
            // Back, it is ignored. Example: StartTime 0 and EndTime 60000 become
            // 1970-01-01T00:00:00Z to 00:01:00Z, since both values are Unix milliseconds.
            if (parameters.StartTime != null)
            {
                if (parameters.EndTime != null)
                {
                    constraints.Interval = new TimeInterval
                    {
                        StartTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.StartTime.Value),
                        EndTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.EndTime.Value)
                    };
                }
            }

            return constraints;
        }

        /// <summary>
        /// Same checks and interval rules as the metric overload, with a required resource name
        /// added.
        /// </summary>
        public GetResourceDataConstraints Parse(string systemId, string groupName, string metricName, string resourceName, GetMetricDataParameters parameters)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            if (string.IsNullOrEmpty(metricName))
            {
                throw new ArgumentNullException(nameof(metricName));
            }

            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (parameters.Back == null)
            {
                if (parameters.StartTime == null)
                    throw new ArgumentNullException(nameof(parameters.StartTime));
            }
            if (parameters.Back == null)
            {
                if (parameters.EndTime == null)
                    throw new ArgumentNullException(nameof(parameters.EndTime));
            }

            // Copies Back and IntervalSize like the metric version, and also adds the resource
            // name.
            GetResourceDataConstraints constraints = new GetResourceDataConstraints()
            {
                SystemId = systemId,
                GroupName = groupName,
                MetricName = metricName,
                ResourceName = resourceName,
                Back = parameters.Back,
                IntervalSize = parameters.IntervalSize
            };
            if (parameters.StartTime != null)
            {
                if (parameters.EndTime != null)
                {
                    constraints.Interval = new TimeInterval
                    {
                        StartTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.StartTime.Value),
                        EndTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.EndTime.Value)
                    };
                }
            }

            return constraints;
        }

        /// <summary>
        /// Same validation and interval handling as the other Parse overloads, but only Back is
        /// copied from the parameters; this constraints object gets no IntervalSize.
        /// </summary>
        public GetResourcesConstraints Parse(string systemId, string groupName, string metricName, GetResourcesParameters parameters)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            if (string.IsNullOrEmpty(metricName))
            {
                throw new ArgumentNullException(nameof(metricName));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (parameters.Back == null)
            {
                if (parameters.StartTime == null)
                    throw new ArgumentNullException(nameof(parameters.StartTime));
            }
            if (parameters.Back == null)
            {
                if (parameters.EndTime == null)
                    throw new ArgumentNullException(nameof(parameters.EndTime));
            }

            GetResourcesConstraints constraints = new GetResourcesConstraints()
            {
                SystemId = systemId,
                GroupName = groupName,
                MetricName = metricName,
                Back = parameters.Back
            };
            if (parameters.StartTime != null)
            {
                if (parameters.EndTime != null)
                {
                    constraints.Interval = new TimeInterval
                    {
                        StartTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.StartTime.Value),
                        EndTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.EndTime.Value)
                    };
                }
            }

            return constraints;
        }

        public GetMetricDataConstraints ParseTopN(string systemId, string groupName, string metricName, int topCount, GetMetricDataParameters parameters)
        {
            // All argument checks and the interval conversion happen in the shared Parse, so
            // invalid input throws before TopN is set.
            var constraints = Parse(systemId, groupName, metricName, parameters);
            constraints.TopN = topCount;

            return constraints;
        }

        public GetMetricDataConstraints ParseBottomN(string systemId, string groupName, string metricName, int bottomCount, GetMetricDataParameters parameters)
        {
            // Reuses the same Parse, then sets BottomN instead of TopN; the two methods differ
            // only in that field.
            var constraints = Parse(systemId, groupName, metricName, parameters);
            constraints.BottomN = bottomCount;

            return constraints;
        }

        /// <summary>
        /// Create the models for <see cref="ServiceViewModel"/>
        /// </summary>
        /// <param name="services">The collection of service items to create models for</param>
        /// <returns>The collection of <see cref="ServiceViewModel"/></returns>
        public ResourceCollection<ServiceViewModel> Create(IEnumerable<ServiceOverview> services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // Each item is mapped on its own, and AfterMap adds a self link pointing at that
            // service by name. If mapping yields null, the null-conditional skips the link, and
            // the null still goes into the collection.
            var result = services
                .Select(x => _mapper.Map<ServiceOverview, ServiceViewModel>(x, opts => opts.AfterMap((src, dst) => dst?.Links.Add(new Link(_urlHelper.Link("Shared.GetServiceByName", new { controller = "Services", name = dst.ServiceName }), "self")))))
                .ToResourceCollection(name: "Services");
            // The collection's own self link is added after the items are built, so it sits on the
            // collection and not on any element.
            result.Links.Add(new Link(_urlHelper.Link("Shared.GetServices", new { controller = "Services" }), "self"));

            return result;
        }

        /// <summary>
        /// Create the model for <see cref="Service"/>
        /// </summary>
        /// <param name="service">The service to create a model for</param>
        /// <returns>The <see cref="ServiceDetailViewModel"/></returns>
        public ServiceDetailViewModel Create(Service service)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            // Uses the same AfterMap link step as the list overload, so a single service and a
            // list entry get identical self links.
            return _mapper.Map<Service, ServiceDetailViewModel>(service, opts => opts.AfterMap((src, dst) => dst?.Links.Add(new Link(_urlHelper.Link("Shared.GetServiceByName", new { controller = "Services", name = dst.ServiceName }), "self"))));
        }

        /// <summary>
        /// Create model for <see cref="LicenseStatus"/>
        /// </summary>
        /// <param name="license">The status of the license</param>
        /// <returns>The license status model</returns>
        public LicenseStatusViewModel Create(LicenseStatus license)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            // Mapping happens first, and the link is then appended to the mapped object's Links,
            // which must already exist after mapping.
            var viewModel = _mapper.Map<LicenseStatusViewModel>(license);
            viewModel.Links.Add(new Link(_urlHelper.Link("Shared.GetLicense", new { controller = "License" }), "self"));

            return viewModel;
        }

        /// <summary>
        /// Pulls out only the key string; whatever it holds, null or empty included, is returned as
        /// is.
        /// </summary>
        public string Parse(LicenseKeyViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            return viewModel.LicenseKey;
        }

        /// <summary>
        /// Parses sorting parameters into a sorting constraints object.
        /// </summary>
        /// <param name="parameters">The parameters to parse</param>
        /// <returns>The constraints</returns>
        public Core.Sorting.SortingConstraints Parse(Core.Api.Controllers.Query.ISortParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Null or empty Sort means no sorting, and null is returned. A whitespace-only value
            // passes this check and is trimmed to an empty string before it is passed on.
            if (!string.IsNullOrEmpty(parameters.Sort))
            {
                return new Core.Sorting.SortingConstraints(parameters.Sort.Trim());
            }

            return null;
        }

        #endregion Methods

        #region Variables

        /// <summary>
        /// Resolves named routes into absolute links; every self and relation link in this class
        /// comes from it, apart from the two analytic service URLs.
        /// </summary>
        private readonly IUrlHelper _urlHelper;
        /// <summary>
        /// Used only for the admin and dashboards URLs of the data source list.
        /// </summary>
        private readonly IForwardedHeadersLinkService _linkService;
        /// <summary>
        /// Used only by the service and license overloads; the data source models are filled in by
        /// hand.
        /// </summary>
        private readonly IMapper _mapper;

        #endregion Variables
    }
}
