/*
 * Turns API request parameters into query constraints, and domain models into HAL view models with
 * hyperlinks, for systems, system groups, VM settings and system properties. The Parse overloads
 * check incoming parameters and build either time intervals or filter constraints through the
 * filter parser. The Create overloads map models through AutoMapper or by hand, then attach links
 * that the URL helper builds from named routes. The paged overloads add self, first, prev, next
 * and last links that repeat the caller's search, filter and page size. The three injected
 * dependencies are the only state, and they are set once in the constructor.
 */
using AutoMapper;
using Core.Api.Controllers.Query;
using Core.Extensions;
using Core.Filtering;
using Core.Paging;
using Hal;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Shared.Api.Controllers.Query;
using Shared.Models;
using Shared.Services.Constraints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Api.ViewModels.Systems
{
    public class SystemModelFactory : ISystemModelFactory
    {
        /// <summary>
        /// Resolves named routes such as "Shared.GetSystems" into link URLs; every Create overload
        /// uses it, so route names and route-value names here must match the routes the controllers
        /// register.
        /// </summary>
        private readonly IUrlHelper _urlHelper;
        private readonly IMapper _mapper;
        private readonly IFilterParser _filterParser;

        /// <summary>
        /// Null dependencies are rejected here so that a factory, once built, never fails partway
        /// through building a response because a dependency is missing.
        /// </summary>
        public SystemModelFactory(IUrlHelper urlHelper, IMapper mapper, IFilterParser filterParser)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _filterParser = filterParser ?? throw new ArgumentNullException(nameof(filterParser));
        }

        /// <summary>
        /// Converts the millisecond Unix timestamps in the request into a TimeInterval; for
        /// example, a StartTime of 1500 becomes 1.5 seconds past the epoch.
        /// </summary>
        public IInterval Parse(GetVirtualMachineParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (!parameters.StartTime.HasValue)
            {
                // The exception carries the TimeInterval property name rather than "parameters",
                // so the caller can tell which bound is missing.
                throw new ArgumentNullException(nameof(TimeInterval.StartTime));
            }

            if (!parameters.EndTime.HasValue)
            {
                throw new ArgumentNullException(nameof(TimeInterval.EndTime));
            }

            return new TimeInterval
            {
                StartTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.StartTime.Value),
                EndTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.EndTime.Value),
            };
        }

        /// <summary>
        /// At least one of Back and StartTime is required, and both may be given; Back is copied as
        /// is, while StartTime becomes a zero-length interval.
        /// </summary>
        public GetPropertiesConstraints Parse(GetPropertiesParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // A missing pair is reported as ArgumentException rather than ArgumentNullException,
            // because no single argument is null here.
            if (!parameters.Back.HasValue)
            {
                if (!parameters.StartTime.HasValue)
                {
                    throw new ArgumentException("'StartTime' or 'Back' is required.");
                }
            }

            var constraints = new GetPropertiesConstraints
            {
                Back = parameters.Back
            };

            // The interval starts and ends at the same instant; for example, StartTime 1000 with
            // Back null gives Interval start = end = one second past the epoch and Back null.
            if (parameters.StartTime.HasValue)
            {
                var date = DateTimeOffset.FromUnixTimeMilliseconds(parameters.StartTime.Value);
                constraints.Interval = new TimeInterval
                {
                    StartTime = date,
                    EndTime = date
                };
            }

            return constraints;
        }

        /// <summary>
        /// Builds the response for one system id, embedding the mapped systems under the "Vms" key.
        /// </summary>
        public ResourceCollection<SystemViewModel> Create(IList<global::Shared.Models.System> systems, string systemId, GetVirtualMachineParameters parameters)
        {
            if (systems == null)
            {
                throw new ArgumentNullException(nameof(systems));
            }

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The method group Select(Create) binds to Create(IExtendedSystem), the only
            // one-argument overload, so each system gets its own self link.
            var result = systems.Select(Create).ToResourceCollection("Vms");
            // Adds to the links produced by ToResourceCollection instead of replacing them, and
            // passes StartTime and EndTime so the self link repeats the requested time window.
            result.Links.Add(new Link(_urlHelper.Link("Shared.GetSystemById", new
            {
                controller = "Systems",
                id = systemId,
                parameters.StartTime,
                parameters.EndTime
            }), "self"));

            return result;
        }

        /// <summary>
        /// AutoMapper copies the data, and then Links is replaced by a single self link built from
        /// the system id, so any links the mapping set are discarded.
        /// </summary>
        public SystemViewModel Create(IExtendedSystem system)
        {
            if (system == null)
            {
                throw new ArgumentNullException(nameof(system));
            }

            var result = _mapper.Map<SystemViewModel>(system);
            result.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Shared.GetSystemById", new { controller = "Systems", id = system.Id }), "self")
            };

            return result;
        }

        /// <summary>
        /// Builds one page of the system list; data comes from the paged list and query values from
        /// the request parameters.
        /// </summary>
        public IPagedResource Create(IPagedList<global::Shared.Models.System> systems, SystemParameters parameters)
        {
            if (systems == null)
            {
                throw new ArgumentNullException(nameof(systems));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Page totals are taken from the paged list, not from the request, so the links below
            // reflect the page that was actually returned.
            var result = systems.Select(Create).ToPagedResourceCollection(systems.Total, systems.Page, systems.PageSize, "Systems");
            // Every link repeats SearchQuery, Filter, Active and PageSize, so following it stays
            // within the same result set. For example, on page 2 with TotalPages 3 and both
            // HasPreviousPage and HasNextPage true, prev uses page 1, next page 3 and last page 3.
            // When a neighbour page does not exist, that link is built with a null href rather
            // than left out.
            result.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Shared.GetSystems", new
                {
                    controller = "Systems",
                    parameters.SearchQuery,
                    pageSize = systems.PageSize,
                    page = systems.Page,
                    parameters.Filter,
                    parameters.Active
                }), "self"),
                new Link(_urlHelper.Link("Shared.GetSystems", new
                {
                    controller = "Systems",
                    parameters.SearchQuery,
                    pageSize = systems.PageSize,
                    page = 1,
                    parameters.Filter,
                    parameters.Active
                }), "first"),
                new Link(systems.HasPreviousPage
                    ? _urlHelper.Link("Shared.GetSystems", new
                    {
                        controller = "Systems",
                        parameters.SearchQuery,
                        pageSize = systems.PageSize,
                        page = systems.Page - 1,
                        parameters.Filter,
                        parameters.Active
                    })
                    : null, "prev"),
                new Link(systems.HasNextPage
                    ? _urlHelper.Link("Shared.GetSystems", new
                    {
                        controller = "Systems",
                        parameters.SearchQuery,
                        pageSize = systems.PageSize,
                        page = systems.Page + 1,
                        parameters.Filter,
                        parameters.Active
                    })
                    : null, "next"),
                new Link(_urlHelper.Link("Shared.GetSystems", new
                {
                    controller = "Systems",
                    parameters.SearchQuery,
                    pageSize = systems.PageSize,
                    page = systems.TotalPages > 0 ? systems.TotalPages : 1,
                    parameters.Filter,
                    parameters.Active
                }), "last")
            };

            return result;
        }

        /// <summary>
        /// The filter text is parsed against SystemViewModel property names and turned into
        /// constraints on the System model.
        /// </summary>
        public FilteringConstraints<global::Shared.Models.System> Parse(SystemParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var constraints = _filterParser.Parse<SystemViewModel, global::Shared.Models.System>(parameters.Filter);

            // A non-empty search query is parsed by the same parser as a Name condition and joined
            // with And, so results must match both the filter and the search; a null or empty
            // query adds nothing.
            if (!string.IsNullOrEmpty(parameters.SearchQuery))
            {
                constraints.And(
                    _filterParser.Parse<SystemViewModel, global::Shared.Models.System>($"Name=@{parameters.SearchQuery}").AsExpression());
            }

            return constraints;
        }

        /// <summary>
        /// AfterMap runs after the member mapping, so the self link set there is not overwritten by
        /// the mapping; the link points to the VmSettings controller under the system id.
        /// </summary>
        public VirtualMachineSettingsViewModel Create(VirtualMachineSettings settings, string systemId)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            return _mapper.Map<VirtualMachineSettings, VirtualMachineSettingsViewModel>(settings, options =>
            {
                options.AfterMap((src, dst) =>
                    dst.Links = new List<Link>
                    {
                        new Link(_urlHelper.Link("Shared.GetVmSettings", new { controller = "VmSettings", id = systemId }), "self")
                    });
            });

        }

        /// <summary>
        /// Pages the group overview the same way as the system list, except that the links carry no
        /// Active value.
        /// </summary>
        public IPagedResource Create(IPagedList<SystemGroup> groups, SystemGroupParameters parameters)
        {
            if (groups == null)
            {
                throw new ArgumentNullException(nameof(groups));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Each group's self link copies parentGroupName from the current request's route
            // values, so links for nested groups keep the parent segment; when the route has no
            // such value, null is passed.
            var result = groups.Select(x => new SystemGroupOverviewViewModel
            {
                Name = x.Name,
                Links = new List<Link>
                {
                    new(_urlHelper.Link("Shared.GetSystemGroupByName", new { controller = "Groups", parentGroupName = _urlHelper.ActionContext.RouteData.Values["parentGroupName"], groupName = x.Name }), "self")
                }
            }).ToPagedResourceCollection(groups.Total, groups.Page, groups.PageSize, "Groups");
            // The last link falls back to page 1 when TotalPages is 0, so an empty result never
            // links to page 0.
            result.Links = new List<Link>
                {
                    new(_urlHelper.Link("Shared.GetSystemGroups", new
                    {
                        controller = "Groups",
                        parameters.SearchQuery,
                        pageSize = groups.PageSize,
                        page = groups.Page,
                        parameters.Filter
                    }), "self"),
                    new(_urlHelper.Link("Shared.GetSystemGroups", new
                    {
                        controller = "Groups",
                        parameters.SearchQuery,
                        pageSize = groups.PageSize,
                        page = 1,
                        parameters.Filter
                    }), "first"),
                    new(
                        groups.HasPreviousPage
                            ? _urlHelper.Link("Shared.GetSystemGroups", new
                            {
                                controller = "Groups",
                                parameters.SearchQuery,
                                pageSize = groups.PageSize,
                                page = groups.Page - 1,
                                parameters.Filter
                            })
                            : null, "prev"),
                    new(
                        groups.HasNextPage
                            ? _urlHelper.Link("Shared.GetSystemGroups", new
                            {
                                controller = "Groups",
                                parameters.SearchQuery,
                                pageSize = groups.PageSize,
                                page = groups.Page + 1,
                                parameters.Filter
                            })
                            : null, "next"),
                    new(_urlHelper.Link("Shared.GetSystemGroups", new
                    {
                        controller = "Groups",
                        parameters.SearchQuery,
                        pageSize = groups.PageSize,
                        page = groups.TotalPages > 0 ? groups.TotalPages : 1,
                        parameters.Filter
                    }), "last")
                };

            return result;
        }

        /// <summary>
        /// Systems in the group go through Create(IExtendedSystem), and the self link carries
        /// searchQuery so it reproduces the same filtered view.
        /// </summary>
        public SystemGroupDetailsViewModel Create(SystemGroupDetails result, string searchQuery)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            return new SystemGroupDetailsViewModel
            {
                Name = result.Name,
                Systems = result.Systems.Select(Create).ToList(),
                Links = new List<Link>
                {
                    new(_urlHelper.Link("Shared.GetSystemGroupByName", new { controller = "Groups", groupName = result.Name, searchQuery }),
                        "self")
                }
            };
        }

        /// <summary>
        /// Mirrors Parse(SystemParameters), with the filter interpreted against
        /// SystemGroupOverviewViewModel names and applied to SystemGroup.
        /// </summary>
        public FilteringConstraints<SystemGroup> Parse(SystemGroupParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var constraints = _filterParser.Parse<SystemGroupOverviewViewModel, SystemGroup>(parameters.Filter);

            // A non-empty search query becomes a Name condition joined with And; a null or empty
            // query leaves the parsed filter unchanged.
            if (!string.IsNullOrEmpty(parameters.SearchQuery))
            {
                constraints.And(
                    _filterParser.Parse<SystemGroupOverviewViewModel, SystemGroup>($"Name=@{parameters.SearchQuery}").AsExpression());
            }

            return constraints;
        }

        /// <summary>
        /// Lists the systems of one group under the "Systems" key, and replaces any collection
        /// links with a single self link to the group.
        /// </summary>
        public ResourceCollection<SystemViewModel> Create(IList<global::Shared.Models.System> systems, string groupName)
        {
            if (systems == null)
            {
                throw new ArgumentNullException(nameof(systems));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            var result = systems.Select(Create).ToResourceCollection("Systems");
            result.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Shared.GetSystemGroupByName", new { controller = "Groups", groupName }), "self")
            };

            return result;
        }

        /// <summary>
        /// Each dictionary entry becomes one name/value view model, listed in the dictionary's
        /// enumeration order; the self link points to the properties route of the given system id.
        /// </summary>
        public SystemPropertiesViewModel Create(IDictionary<string, string> properties, string systemId)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            return new SystemPropertiesViewModel
            {
                Properties = properties.Select(x => new SystemPropertyViewModel
                {
                    Name = x.Key,
                    Value = x.Value
                }).ToList(),
                Links = new List<Link>
                {
                    new(_urlHelper.Link("Shared.GetSystemProperties", new { controller = "Systems", id = systemId }), "self")
                }
            };
        }
    }
}
