/*
 * Turns metric domain objects into HAL-style view models for a metrics API. Each result gets
 * "self" and related links, built from named routes through the injected IUrlHelper. Most models
 * are assembled by hand; only the high resolution calendar goes through AutoMapper. For metric
 * data, the public Create overloads choose between the table helper and the point helper based on
 * the metric type. They then pick a link route, either through GetMetricLink (top-N, bottom-N or
 * plain) or a fixed per-resource route. Links for data and resources carry the request's
 * StartTime, EndTime and Back values, so following a link returns the same time window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metrics.Api.Controllers.Query;
using Shared;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels;
using Shared.Api.ViewModels.Metrics;
using Microsoft.AspNetCore.Mvc;
using Hal;
using Hal.Extensions;
using Shared.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using Link = Hal.Link;
using Resource = Shared.Models.Resource;
using MetricDataValueViewModel = Shared.Api.ViewModels.Metrics.MetricDataValueViewModel;
using MetricGroupAvailability = Metrics.Models.MetricGroupAvailability;
using MetricGroupDataAvailabilityViewModel = Metrics.Api.ViewModels.Metrics.MetricGroupDataAvailabilityViewModel;
using CollectionRateAvailabilityViewModel = Metrics.Api.ViewModels.Metrics.CollectionRateAvailabilityViewModel;
using IntervalAvailabilityViewModel = Metrics.Api.ViewModels.Metrics.IntervalAvailabilityViewModel;
using DataAvailabilityViewModel = Metrics.Api.ViewModels.Metrics.DataAvailabilityViewModel;
using HighResolutionCalendarViewModel = Metrics.Api.ViewModels.Metrics.HighResolutionCalendarViewModel;

namespace Metrics.Api.ViewModels
{
    /// <summary>
    /// Holds only the two readonly services set in the constructor. Every public Create checks its
    /// arguments first and builds new view model objects and link lists on each call.
    /// </summary>
    public class ModelFactory : IModelFactory
    {
        #region Constructors

        /// <summary>
        /// Both services are required. Passing null for either throws here, so the other methods
        /// use the fields without checking them again.
        /// </summary>
        public ModelFactory(IUrlHelper urlHelper, AutoMapper.IMapper mapper)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        #endregion

        #region IModelFactory Implementation

        /// <summary>
        /// Builds the groups listing. When parameters.Include equals "Metrics" ignoring case, for
        /// example "metrics", each group becomes a GroupDetailsViewModel with its metrics inlined.
        /// Any other value, such as "all", gives a bare GroupViewModel that has only a self link. A
        /// null parameters object also gives the bare form, because the null-conditional compares
        /// null with "Metrics".
        /// </summary>
        public ResourceCollection<GroupViewModel> Create(IEnumerable<global::Metrics.Models.MetricGroupDetail> groups, string systemId, GetMetricGroupParameters parameters)
        {
            if(groups == null)
                throw new ArgumentNullException(nameof(groups));
            if(String.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));

            var collection = groups.Select(x =>
                {
                    // Inlined metrics go through the protected per-metric overload, so each one
                    // gets a self link without any time window parameters.
                    if (String.Equals(parameters?.Include, "Metrics", StringComparison.OrdinalIgnoreCase))
                        return new GroupDetailsViewModel
                        {
                            Name = x.Name,
                            Metrics = x.Metrics.Select(m => (MetricViewModel)Create(m, systemId, x.Name)).ToList(),
                            Links = new List<Link>
                            {
                                new Link(_urlHelper.Link("Metrics.GetGroupByName", new { controller = "Groups", systemId = systemId, name = x.Name }), "self"),
                            },
                        };

                    return new GroupViewModel
                    {
                        Name = x.Name,
                        Links = new List<Link>
                        {
                            new Link(_urlHelper.Link("Metrics.GetGroupByName", new { controller = "Groups", systemId = systemId, name = x.Name }), "self"),
                        },
                    };
                })
                .ToResourceCollection("Groups");

            // The listing's self link passes the same include value back as a route value, so
            // following it returns the same shape of response; a null Include simply adds no
            // value.
            collection.Links.Add(new Link(
                _urlHelper.Link("Metrics.GetGroups", new { controller = "Groups", systemId = systemId, include = parameters?.Include }), "self"));

            return collection;
        }

        /// <summary>
        /// Accepts any MetricGroup, but only a MetricGroupDetail carries metrics. For a plain
        /// MetricGroup the as-cast gives null, so Metrics is left null rather than an empty list.
        /// </summary>
        public GroupDetailsViewModel Create(MetricGroup group, string systemId)
        {
            if(group == null)
                throw new ArgumentNullException(nameof(group));
            if (string.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));

            var detailed = group as global::Metrics.Models.MetricGroupDetail;

            var metrics = detailed?.Metrics;

            // Unlike the listing items, this model also gets a link with rel "Metrics", pointing
            // at the group's metric listing.
            return new GroupDetailsViewModel
            {
                Name = group.Name,
                Metrics = metrics?.Select(x => (MetricViewModel)Create(x, systemId, group.Name)).ToList(),
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("Metrics.GetGroupByName", new { controller = "Groups", systemId = systemId, name = group.Name }), "self"),
                    new Link(_urlHelper.Link("Metrics.GetMetrics", new { controller = "Metrics", systemId = systemId, groupName = group.Name }), "Metrics"),
                },
            };
        }

        /// <summary>
        /// Lists a group's metrics, each built by the protected per-metric overload, then adds a
        /// self link for the whole listing. The group name is required because every metric link is
        /// scoped to it.
        /// </summary>
        public ResourceCollection<Api.ViewModels.Metrics.MetricViewModel> Create(IEnumerable<IMetric> metrics, string systemId, string groupName)
        {
            if (metrics == null)
                throw new ArgumentNullException(nameof(metrics));
            if(String.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));

            var collection = metrics.Select(x => Create(x, systemId, groupName)).ToResourceCollection("Metrics");

            collection.Links.Add(new Link(
                _urlHelper.Link("Metrics.GetMetrics", new { controller = "Metrics", systemId = systemId, groupName = groupName }), "self"));

            return collection;
        }

        /// <summary>
        /// Builds one metric's data for a group-level request. Id comes from Name and the display
        /// Name from MetricName. Interval bounds become Unix milliseconds, so 1970-01-01T00:00:01Z
        /// becomes 1000.
        /// </summary>
        public MetricDataViewModel Create(IMetricData metric, string systemId, string groupName, GetMetricDataParameters parameters, int? topN = null, int? botN = null)
        {
            if (metric == null)
                throw new ArgumentNullException(nameof(metric));
            if(String.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));
            if(String.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var model = new MetricDataViewModel
            {
                Id = metric.Name,
                Name = metric.MetricName,
                Interval = new IntervalViewModel
                {
                    Start = metric.Interval.StartTime.ToUnixTimeMilliseconds(),
                    End = metric.Interval.EndTime.ToUnixTimeMilliseconds(),
                }
            };

            // Table metrics keep only their TableMetricDataValue items, and every other type keeps
            // only MetricDataValue items; OfType drops values of the other kind. When Values is
            // null, Data ends up null in either branch because both helpers pass null through. The
            // point branch passes metric.Name as the metric for the resource links.
            model.Data = metric.Type != MetricType.Table
                ? Create(metric.Values?.OfType<MetricDataValue>().ToList(), systemId, groupName, metric.Name, parameters)
                : Create(metric.Values?.OfType<TableMetricDataValue>())
                ;

            // GetMetricLink throws NotSupportedException for any type other than Collection,
            // Resource or Table. The data has already been built by then, but the model is not
            // returned.
            model.Links = new List<Link>
                {
                    GetMetricLink(metric, systemId, groupName, parameters, topN, botN)
                };

            return model;
        }


        /// <summary>
        /// Resource-level variant. It builds the body the same way as the overload above, but
        /// requires a resourceName and links straight to that resource. It does not go through
        /// GetMetricLink, so there is no type check and no top-N or bottom-N route.
        /// </summary>
        public MetricDataViewModel Create(IMetricData metric, string systemId, string groupName, string resourceName, GetMetricDataParameters parameters)
        {
            if (metric == null)
                throw new ArgumentNullException(nameof(metric));
            if (String.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));
            if (String.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var model = new MetricDataViewModel
            {
                Id = metric.Name,
                Name = metric.MetricName,
                Interval = new IntervalViewModel
                {
                    Start = metric.Interval.StartTime.ToUnixTimeMilliseconds(),
                    End = metric.Interval.EndTime.ToUnixTimeMilliseconds()
                }
            };

            model.Data = metric.Type != MetricType.Table
                ? Create(metric.Values?.OfType<MetricDataValue>().ToList(), systemId, groupName, metric.Name, parameters)
                : Create(metric.Values?.OfType<TableMetricDataValue>())
                ;
            
            // Like GetMetricLink, this link carries the start and end times and Back, so following it
            // repeats the same time window.
            model.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Metrics.GetMetricResourceByName", new { controller = "Resources", systemId = systemId, group = groupName, metric = metric.Name, resource = resourceName, startTime = parameters.StartTime, endTime = parameters.EndTime, back = parameters.Back }), "self")
            };

            return model;
        }

        /// <summary>
        /// Lists the resources of one metric. Every item link and the listing link carry the same
        /// StartTime, EndTime and Back from parameters, so moving from the list to a resource keeps
        /// the requested window.
        /// </summary>
        public ResourceCollection<ResourceViewModel> Create(IEnumerable<Resource> resources, string systemId, string group, string metric, GetResourcesParameters parameters)
        {
            if (resources == null)
                throw new ArgumentNullException(nameof(resources));
            if(String.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));
            if (String.IsNullOrEmpty(group))
                throw new ArgumentNullException(nameof(group));
            if(String.IsNullOrEmpty(metric))
                throw new ArgumentNullException(nameof(metric));
            if(parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // Each resource's link is built with its own name as the resource route value; the
            // other route values are shared by the whole list.
            var collection = resources.Select(x =>
                {
                    return new ResourceViewModel
                    {
                        Name = x.Name,
                        Links = new List<Link>
                        {
                            new Link(
                                _urlHelper.Link(
                                    "Metrics.GetMetricResourceByName", new
                                    {
                                        controller = "Resources",
                                        systemId = systemId,
                                        group = group,
                                        metric = metric,
                                        resource = x.Name,
                                        startTime = parameters.StartTime,
                                        endTime = parameters.EndTime,
                                        back = parameters.Back
                                    }),
                                    "self"
                            )
                        }
                    };
                })
                .ToResourceCollection("Resources");

            collection.Links.Add(new Link(
                _urlHelper.Link("Metrics.GetMetricResources", new { controller = "Resources", systemId = systemId, group = group, metric = metric, startTime = parameters.StartTime, endTime = parameters.EndTime, back = parameters.Back }), 
                "self"));

            return collection;
        }

        /// <summary>
        /// Builds data availability for all groups of a system. CollectionRate stays null when the
        /// source has none, and each source interval maps to exactly one interval model. These
        /// availability routes take the system as "id" rather than "systemId".
        /// </summary>
        public ResourceCollection<MetricGroupDataAvailabilityViewModel> Create(IEnumerable<MetricGroupAvailability> availability, string systemId)
        {
            if(availability == null)
                throw new ArgumentNullException(nameof(availability));
            if(String.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));

            var collection = availability.Select(x =>
                    {
                        // Times become Unix milliseconds. Interval is copied unchanged.
                        var model = new MetricGroupDataAvailabilityViewModel
                        {
                            Group = x.Group,
                            CollectionRate = x.CollectionRate == null ? null : new CollectionRateAvailabilityViewModel
                            {
                                StartTime = x.CollectionRate.StartTime.ToUnixTimeMilliseconds(),
                                EndTime = x.CollectionRate.EndTime.ToUnixTimeMilliseconds(),
                                Interval = x.CollectionRate.Interval
                            },
                            Intervals = x.Intervals
                                .Select(i => new IntervalAvailabilityViewModel
                                {
                                    StartTime = i.StartTime.ToUnixTimeMilliseconds(),
                                    EndTime = i.EndTime.ToUnixTimeMilliseconds(),
                                    Interval = i.Interval
                                })
                                .ToList()
                        };

                        // The per-group link uses the group name from the item itself (x.Group).
                        model.Links = new List<Link>
                        {
                            new Link(_urlHelper.Link("Metrics.GetGroupDataAvailability", new { controller = "Availability", id = systemId, groupName = x.Group }), "self")
                        };

                        return model;
                    })
                .ToResourceCollection("Groups");
            
            // The collection's self link points at the system-wide availability route, with no
            // group.
            collection.Links.Add(new Link(
                _urlHelper.Link("Metrics.GetSystemDataAvailability", new { controller = "Availability", id = systemId }), "self"));

            return collection;
        }

        /// <summary>
        /// Single-group availability, using the same projection as the list overload. The link's
        /// group name comes from the groupName argument, not from availability.Group, so the caller
        /// decides which name the self link shows.
        /// </summary>
        public DataAvailabilityViewModel Create(MetricGroupAvailability availability, string systemId, string groupName)
        {
            if(availability == null)
                throw new ArgumentNullException(nameof(availability));
            if(String.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));
            if(String.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));

            var model = new DataAvailabilityViewModel
            {
                CollectionRate = availability.CollectionRate == null
                    ? null
                    : new CollectionRateAvailabilityViewModel
                    {
                        StartTime = availability.CollectionRate.StartTime.ToUnixTimeMilliseconds(),
                        EndTime = availability.CollectionRate.EndTime.ToUnixTimeMilliseconds(),
                        Interval = availability.CollectionRate.Interval
                    },
                Intervals = availability.Intervals
                    .Select(i => new IntervalAvailabilityViewModel
                    {
                        StartTime = i.StartTime.ToUnixTimeMilliseconds(),
                        EndTime = i.EndTime.ToUnixTimeMilliseconds(),
                        Interval = i.Interval
                    })
                    .ToList()
            };

            model.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Metrics.GetGroupDataAvailability", new { controller = "Availability", id = systemId, groupName = groupName }), "self")
            };

            return model;
        }

        /// <summary>
        /// The only overload that uses AutoMapper. Add is called on the mapped model's Links, so it
        /// relies on the mapping leaving Links as a list.
        /// </summary>
        public HighResolutionCalendarViewModel Create(global::Metrics.Models.HighResolutionCalendar metric, string systemId)
        {
            if(metric == null)
                throw new ArgumentNullException(nameof(metric));
            if(String.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));

            var model = _mapper.Map<HighResolutionCalendarViewModel>(metric);

            model.Links.Add(new Link(_urlHelper.Link("Metrics.GetSystemHighResolutionCalendar", new { controller = "HighResolutionCalendar", id = systemId }), "self"));

            return model;
        }
        
        #endregion

        #region Helpers

        /// <summary>
        /// Wraps each table value in a TableDataValueViewModel, keeping the source order. Null
        /// input returns null, which the table branches above rely on.
        /// </summary>
        private IList<IMetricDataValueViewModel> Create(IEnumerable<TableMetricDataValue> values)
        {
            return values?.Select(x => new TableDataValueViewModel(x)).ToList<IMetricDataValueViewModel>();
        }

        /// <summary>
        /// Returns one of two shapes. If any value is a ResourceMetricDataValue, only those values
        /// are kept and they are grouped per resource, so plain values mixed in are dropped.
        /// Otherwise every value becomes a date and value point. Null input returns null.
        /// </summary>
        private IList<IMetricDataValueViewModel> Create(IList<MetricDataValue> values, string systemId, string group, string metric, GetMetricDataParameters parameters)
        {
            if (values == null)
                return null;

            // Example: values for resource "b" at t2, "a" at t1 and "b" at t0 give two entries.
            // "a" comes first with [t1], then "b" with [t0, t2], because groups are ordered by
            // name and each group's points by date.
            var resources = values.OfType<ResourceMetricDataValue>().ToList();
            if(resources.Any() == true)
                return resources
                        .GroupBy(x => x.Resource)
                        .OrderBy(x => x.Key)
                        .Select(x =>
                            {
                                var model = new ResourceMetricDataViewModel
                                {
                                    Name = x.Key,
                                    Data = x.Select(d => new MetricDataValueViewModel
                                        {
                                            Date = d.Date.ToUnixTimeMilliseconds(), 
                                            Value = d.Value
                                        })
                                        .OrderBy(d => d.Date)
                                        .ToList()
                                };

                                // Each resource entry links to that resource's data with the same
                                // time window. The null-conditionals on parameters mean a null
                                // parameters object adds no time values.
                                model.Links = new List<Link>
                                {
                                    new Link(_urlHelper.Link("Metrics.GetMetricResourceByName", new{ controller = "Resources", systemId = systemId, group = group, metric = metric, resource = x.Key, startTime = parameters?.StartTime, endTime = parameters?.EndTime, back = parameters?.Back }), "self")
                                };

                                return model as IMetricDataValueViewModel;
                            })
                        .ToList();

            // Points are sorted by ascending Unix-millisecond date. OrderBy is stable, so points
            // with equal dates keep their input order.
            return values
                .Select(x => new MetricDataValueViewModel
                    {
                        Date = x.Date.ToUnixTimeMilliseconds(),
                        Value = x.Value,
                    })
                .OrderBy(x => x.Date)
                .Cast<IMetricDataValueViewModel>()
                .ToList();
        }

        /// <summary>
        /// Chooses the self link route from the metric type and the counts. For Collection,
        /// Resource and Table, topN wins over botN: topN 5 with botN 3 gives GetTopNMetricByName
        /// with count 5. botN alone gives GetBottomNMetricByName, and neither gives
        /// GetMetricByName. Any other type throws NotSupportedException. A null parameters object
        /// adds no time values.
        /// </summary>
        protected Link GetMetricLink(IMetric metric, string systemId, string groupName, IIntervalParameters parameters = null, int? topN = null, int? botN = null)
        {
            return metric.Type switch
            {
                MetricType.Collection or MetricType.Resource or MetricType.Table => topN.HasValue switch
                    {
                        true => new Link(_urlHelper.Link("Metrics.GetTopNMetricByName", new
                                {
                                    controller = "Metrics",
                                    systemId = systemId,
                                    groupName = groupName,
                                    metricName = metric.Name,
                                    count = topN,
                                    startTime = parameters?.StartTime,
                                    endTime = parameters?.EndTime,
                                    back = parameters?.Back
                                }),
                                "self"),
                        false => botN.HasValue switch 
                        {
                            true => new Link(_urlHelper.Link("Metrics.GetBottomNMetricByName", new
                                {
                                    controller = "Metrics",
                                    systemId = systemId,
                                    groupName = groupName,
                                    metricName = metric.Name,
                                    count = botN,
                                    startTime = parameters?.StartTime,
                                    endTime = parameters?.EndTime,
                                    back = parameters?.Back
                                }),
                                "self"),
                            false => new Link(_urlHelper.Link("Metrics.GetMetricByName", new
                                {
                                    controller = "Metrics",
                                    systemId = systemId,
                                    groupName = groupName,
                                    metricName = metric.Name,
                                    startTime = parameters?.StartTime,
                                    endTime = parameters?.EndTime,
                                    back = parameters?.Back
                                }),
                                "self")
                        } 
                },
                _ => throw new NotSupportedException($"Metric type '{metric.Type}' is not supported.")
            };
        }

        /// <summary>
        /// Builds the summary view of a metric. IsResource is true only for the Resource type. The
        /// self link carries no time window, unlike the data links built by the data Create
        /// overloads.
        /// </summary>
        protected Api.ViewModels.Metrics.MetricViewModel Create(IMetric metric, string systemId, string groupName)
        {
            return new Api.ViewModels.Metrics.MetricViewModel
            {
                Id = metric.Name,
                IsResource = metric.Type == MetricType.Resource,
                Units = metric.Units,
                Links = new List<Link>
                {
                    new Link(
                        _urlHelper.Link("Metrics.GetMetricByName",
                            new {controller = "Metrics", systemId = systemId, groupName = groupName, metricName = metric.Name}),
                        "self")
                }
            };
        }
        #endregion

        #region Properties

        /// <summary>
        /// Resolves every link in this class. The route names passed to it must match the
        /// application's named routes, and the anonymous objects supply their route values.
        /// </summary>
        readonly IUrlHelper _urlHelper;
        /// <summary>
        /// Used only by the high resolution calendar overload.
        /// </summary>
        readonly AutoMapper.IMapper _mapper;

        #endregion
    }
}
