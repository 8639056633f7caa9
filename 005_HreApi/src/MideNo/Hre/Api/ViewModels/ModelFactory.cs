/*
 * Turns domain results for thresholds, KPI logs, efficiency, health, pricing, charge back and
 * reclamation into hypermedia view models, and turns pricing edit view models back into domain
 * objects. Every Create rejects null input first and then maps with the injected AutoMapper
 * instance. The list and paged overloads then wrap the mapped items with a Hal extension and
 * attach links, built by the injected URL helper from a named route and an anonymous object of
 * route values. Plain collections get one self link appended, while paged results get their Links
 * replaced by a self, first, prev, next and last set. The two injected services are the only
 * state: they are set once in the constructor and only read after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Core.Paging;
using Microsoft.AspNetCore.Mvc;
using Hal;
using Hal.Extensions;
using Hre.Api.Controllers.Query;
using Hre.Api.ViewModels.Reclamation;
using Hre.Models;
using Hre.Models.Reclamation;
using Link = Hal.Link;

namespace Hre.Api.ViewModels
{
    /// <summary>
    /// Implements IModelFactory as one set of overloads, and the compiler picks one from the
    /// argument types. Adding an overload whose parameter is a base type or interface of an
    /// existing one can change which method a caller reaches, so check call sites when adding one.
    /// </summary>
    public class ModelFactory : IModelFactory
    {
        /// <summary>
        /// Maps between domain models and view models in both directions. Every Create and Parse
        /// goes through it, so the mapping configuration it was built with decides which fields
        /// reach the output and, in Parse, the domain objects.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Builds absolute link URLs from named routes. In ASP.NET Core, values in the anonymous
        /// objects that are not parameters of the route are added to the query string, which is how
        /// page, pageSize, topN, time, TypeFilter and SearchQuery reach the generated links.
        /// </summary>
        private readonly IUrlHelper _urlHelper;

        /// <summary>
        /// Both dependencies are checked here, so a missing one fails when the factory is built
        /// instead of on its first Create or Parse call.
        /// </summary>
        public ModelFactory(IMapper mapper, IUrlHelper urlHelper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
        }

        /// <summary>
        /// Maps the thresholds and appends a single self link to the collection's Links. It adds to
        /// Links instead of assigning, unlike the paged overloads, so any links already on the
        /// collection stay. The route gets only the controller value.
        /// </summary>
        public ResourceCollection<ThresholdViewModel> Create(IEnumerable<Threshold> thresholds)
        {
            // The null check runs before mapping, so callers get an ArgumentNullException that
            // names the parameter instead of whatever the mapper would do with a null source.
            if (thresholds == null) {
                throw new ArgumentNullException(nameof(thresholds));
            }

            // The source sequence is enumerated once, inside this Map call, into a List, and the
            // Hal extension wraps that List.
            var collection = _mapper.Map<List<ThresholdViewModel>>(thresholds).ToResourceCollection("Thresholds");
            //Links

            collection.Links.Add(new Link(_urlHelper.Link("Hre.GetKpiThresholds", new {
                controller = "Thresholds"
            }), "self"));

            return collection;
        }

        /// <summary>
        /// The time argument is put into the self link's route values, so following the link
        /// repeats the request with the same time value the logs were fetched for.
        /// </summary>
        public ResourceCollection<KpiLogViewModel> Create(IEnumerable<KpiLog> logs, long time)
        {
            if (logs == null) {
                throw new ArgumentNullException(nameof(logs));
            }

            // Same steps as the thresholds overload: map to a List, wrap it, then append one self
            // link.
            var collection = _mapper.Map<List<KpiLogViewModel>>(logs).ToResourceCollection("Logs");
            //Links

            collection.Links.Add(new Link(_urlHelper.Link("Hre.GetKpiGroupLogs", new {
                controller = "Groups",
                time
            }), "self"));

            return collection;
        }

        /// <summary>
        /// Rules shared by every paged Create below. self points at the current page and first at
        /// page 1. prev and next are always present but are built with a null href when
        /// HasPreviousPage or HasNextPage is false. last uses TotalPages and falls back to 1 when
        /// TotalPages is 0, so it never names page 0. pageSize is the page size the list was built
        /// with. Example: Page 2, PageSize 20 and TotalPages 5 give self 2, first 1, prev 1, next 3
        /// and last 5. Here TypeFilter and SearchQuery go into every link, so paging keeps the same
        /// filtered view.
        /// </summary>
        public IPagedResource Create(IPagedList<GroupEfficiency> efficiency,
            GetEfficiencyGroupsParameters parameters)
        {
            // Both checks run before anything is mapped, so neither a null page nor null
            // parameters leaves a half-built resource.
            if (efficiency == null) {
                throw new ArgumentNullException(nameof(efficiency));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Total, Page and PageSize come from the paged list itself, not from parameters, so
            // the paging metadata describes the data actually fetched. Only TypeFilter and
            // SearchQuery are taken from parameters. Assigning a new List to Links below replaces
            // anything the extension put there.
            var resource = _mapper.Map<List<GroupEfficiencyViewModel>>(efficiency)
                .ToPagedResourceCollection(efficiency.Total, efficiency.Page, efficiency.PageSize, "Groups");

            //Links
            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetKpiEfficiencyGroups", new {
                        controller = "Groups",
                        page = efficiency.Page,
                        pageSize = efficiency.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetKpiEfficiencyGroups", new {
                        controller = "Groups",
                        page = 1,
                        pageSize = efficiency.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "first"),
                new(
                    efficiency.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetKpiEfficiencyGroups", new {
                            controller = "Groups",
                            page = efficiency.Page - 1,
                            pageSize = efficiency.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "prev"),
                new(
                    efficiency.HasNextPage
                        ? _urlHelper.Link("Hre.GetKpiEfficiencyGroups", new {
                            controller = "Groups",
                            page = efficiency.Page + 1,
                            pageSize = efficiency.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetKpiEfficiencyGroups", new {
                        controller = "Groups",
                        page = efficiency.TotalPages > 0 ? efficiency.TotalPages : 1,
                        pageSize = efficiency.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "last")
            };

            // The result is typed as IPagedResource, so callers reach the items and links only
            // through that interface.
            return resource;
        }

        /// <summary>
        /// Uses the same paging links as the group efficiency overload, scoped to one group. The
        /// group value goes into all five links, prev, next and last included, so moving between
        /// pages keeps the same group, filter and search.
        /// </summary>
        public IPagedResource Create(IPagedList<SystemEfficiency> efficiency, string group,
            GetEfficiencySystemsParameters parameters)
        {
            if (efficiency == null) {
                throw new ArgumentNullException(nameof(efficiency));
            }
            // Because this uses string.IsNullOrEmpty, an empty group name also throws, and it
            // throws ArgumentNullException as a null does, so callers that catch by type see one
            // exception for both cases.
            if (string.IsNullOrEmpty(group)) {
                throw new ArgumentNullException(nameof(group));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Mapping starts only after all three checks pass. As with the other paged overloads,
            // the page numbers in the links come from efficiency.
            var resource = _mapper.Map<List<SystemEfficiencyViewModel>>(efficiency)
                .ToPagedResourceCollection(efficiency.Total, efficiency.Page, efficiency.PageSize, "Systems");

            //Links
            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetKpiEfficiencyGroupSystems", new {
                        controller = "Systems",
                        group,
                        page = efficiency.Page,
                        pageSize = efficiency.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetKpiEfficiencyGroupSystems", new {
                        controller = "Systems",
                        group,
                        page = 1,
                        pageSize = efficiency.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "first"),
                new(
                    efficiency.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetKpiEfficiencyGroupSystems", new {
                            controller = "Systems",
                            group,
                            page = efficiency.Page - 1,
                            pageSize = efficiency.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "prev"),
                new(
                    efficiency.HasNextPage
                        ? _urlHelper.Link("Hre.GetKpiEfficiencyGroupSystems", new {
                            controller = "Systems",
                            group,
                            page = efficiency.Page + 1,
                            pageSize = efficiency.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetKpiEfficiencyGroupSystems", new {
                        controller = "Systems",
                        group,
                        page = efficiency.TotalPages > 0 ? efficiency.TotalPages : 1,
                        pageSize = efficiency.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "last")
            };

            return resource;
        }

        /// <summary>
        /// Health groups are not mapped in bulk. Each item goes through the single-group Create, so
        /// every group in the page carries its own self link next to the page-level links set here.
        /// </summary>
        public IPagedResource Create(IPagedList<GroupHealth> health, GetHealthGroupsParameters parameters)
        {
            // All null checks come before the Select below, so they fail before any item is
            // mapped.
            if (health == null) {
                throw new ArgumentNullException(nameof(health));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The method group Create resolves to the GroupHealth overload, so a null element in
            // the page throws ArgumentNullException from that overload. Select is deferred, so
            // those per-item calls run only when ToPagedResourceCollection enumerates the
            // sequence.
            var resource = health.Select(Create)
                .ToPagedResourceCollection(health.Total, health.Page, health.PageSize, "Groups");

            //Links
            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetKpiHealthGroups", new {
                        controller = "Groups",
                        page = health.Page,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetKpiHealthGroups", new {
                        controller = "Groups",
                        page = 1,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "first"),
                new(
                    health.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetKpiHealthGroups", new {
                            controller = "Groups",
                            page = health.Page - 1,
                            pageSize = health.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "prev"),
                new(
                    health.HasNextPage
                        ? _urlHelper.Link("Hre.GetKpiHealthGroups", new {
                            controller = "Groups",
                            page = health.Page + 1,
                            pageSize = health.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetKpiHealthGroups", new {
                        controller = "Groups",
                        page = health.TotalPages > 0 ? health.TotalPages : 1,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "last")
            };

            return resource;
        }

        /// <summary>
        /// Maps one group and appends a self link built from the single-group route. The paged
        /// group health overload calls this once per item.
        /// </summary>
        public GroupHealthViewModel Create(GroupHealth health)
        {
            // A null group throws here. The same happens when the paged overload meets a null
            // element.
            if (health == null) {
                throw new ArgumentNullException(nameof(health));
            }

            // Links must already be non-null after mapping for the Add below to succeed. The
            // mapping result has to provide that list.
            var resource = _mapper.Map<GroupHealthViewModel>(health);
            // The group route value is read from the mapped Name, not from health, so the link
            // follows whatever the mapping writes into Name. If Name comes out null or empty, the
            // generated link cannot carry a group.
            resource.Links.Add(new Link(_urlHelper.Link("Hre.GetKpiHealthGroup", new {
                controller = "Groups",
                group = resource.Name
            }), "self"));

            return resource;
        }

        /// <summary>
        /// Lists health for systems across all groups. The links use Hre.GetKpiHealthSystems with
        /// no group value, unlike the group-scoped overload that follows.
        /// </summary>
        public IPagedResource Create(IPagedList<SystemHealth> health, GetHealthSystemsParameters parameters)
        {
            // Same null checks as the other paged overloads. There is no group to validate in this
            // one.
            if (health == null) {
                throw new ArgumentNullException(nameof(health));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Naming the source type IList<SystemHealth> maps the paged list as a plain list.
            // AfterMap runs after the destination List is filled and sets IsDetail on every item.
            // The group-scoped overload does not set IsDetail.
            var mapped = _mapper.Map<IList<SystemHealth>, List<SystemHealthViewModel>>(health, opts => {
                opts.AfterMap((_, dst) => dst.ForEach(h => h.IsDetail = true));
            });

            // Total, Page and PageSize are still taken from health for the paging metadata, and
            // the page numbers in prev and next come from health.Page.
            var resource = mapped.ToPagedResourceCollection(health.Total, health.Page, health.PageSize, "Systems");

            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetKpiHealthSystems", new {
                        controller = "Systems",
                        page = parameters.Page,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetKpiHealthSystems", new {
                        controller = "Systems",
                        page = 1,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "first"),
                new(
                    health.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetKpiHealthSystems", new {
                            controller = "Systems",
                            page = health.Page - 1,
                            pageSize = health.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "prev"),
                new(
                    health.HasNextPage
                        ? _urlHelper.Link("Hre.GetKpiHealthSystems", new {
                            controller = "Systems",
                            page = health.Page + 1,
                            pageSize = health.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetKpiHealthSystems", new {
                        controller = "Systems",
                        page = health.TotalPages > 0 ? health.TotalPages : 1,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "last")
            };


            // The returned resource carries the mapped items with IsDetail set and the five paging
            // links.
            return resource;
        }

        /// <summary>
        /// Health for the systems in one group. It builds the same five links as the all-groups
        /// overload, but on Hre.GetKpiHealthGroupSystems with the group value in each link.
        /// </summary>
        public IPagedResource Create(IPagedList<SystemHealth> health, string group,
            GetHealthSystemsParameters parameters)
        {
            if (health == null) {
                throw new ArgumentNullException(nameof(health));
            }
            // As in the group efficiency overload, an empty group name is rejected with
            // ArgumentNullException, just as null is.
            if (string.IsNullOrEmpty(group)) {
                throw new ArgumentNullException(nameof(group));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The items are mapped in one call with no AfterMap. IsDetail is therefore not set
            // here and keeps whatever value the mapping gives it.
            var resource = _mapper.Map<List<SystemHealthViewModel>>(health)
                .ToPagedResourceCollection(health.Total, health.Page, health.PageSize, "Systems");

            //Links
            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetKpiHealthGroupSystems", new {
                        controller = "Systems",
                        group,
                        page = health.Page,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetKpiHealthGroupSystems", new {
                        controller = "Systems",
                        group,
                        page = 1,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "first"),
                new(
                    health.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetKpiHealthGroupSystems", new {
                            controller = "Systems",
                            group,
                            page = health.Page - 1,
                            pageSize = health.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "prev"),
                new(
                    health.HasNextPage
                        ? _urlHelper.Link("Hre.GetKpiHealthGroupSystems", new {
                            controller = "Systems",
                            group,
                            page = health.Page + 1,
                            pageSize = health.PageSize,
                            parameters.TypeFilter,
                            parameters.SearchQuery
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetKpiHealthGroupSystems", new {
                        controller = "Systems",
                        group,
                        page = health.TotalPages > 0 ? health.TotalPages : 1,
                        pageSize = health.PageSize,
                        parameters.TypeFilter,
                        parameters.SearchQuery
                    }),
                    "last")
            };

            // The paging metadata and all five links come from health, with group, TypeFilter and
            // SearchQuery repeated in each link.
            return resource;
        }

        /// <summary>
        /// Instance and default pricing both use controller Pricing but different route names, so
        /// each collection's self link points back at its own list.
        /// </summary>
        public ResourceCollection<InstancePricingViewModel> Create(IEnumerable<InstancePricing> instancePricing)
        {
            if (instancePricing == null) {
                throw new ArgumentNullException(nameof(instancePricing));
            }

            // The whole source is enumerated into a List in this Map call before it is wrapped.
            // One self link is then appended, not assigned.
            var collection = _mapper.Map<List<InstancePricingViewModel>>(instancePricing)
                .ToResourceCollection("InstancePricing");
            //Links

            collection.Links.Add(new Link(_urlHelper.Link("Hre.GetInstancePricing", new {
                controller = "Pricing"
            }), "self"));

            return collection;
        }

        /// <summary>
        /// Same steps as the instance pricing overload, but for default pricing and its own route
        /// name.
        /// </summary>
        public ResourceCollection<DefaultPricingViewModel> Create(IEnumerable<DefaultPricing> defaultPricing)
        {
            if (defaultPricing == null) {
                throw new ArgumentNullException(nameof(defaultPricing));
            }

            var collection = _mapper.Map<List<DefaultPricingViewModel>>(defaultPricing)
                .ToResourceCollection("DefaultPricing");
            //Links

            collection.Links.Add(new Link(_urlHelper.Link("Hre.GetDefaultPricing", new {
                controller = "Pricing"
            }), "self"));

            return collection;
        }

        /// <summary>
        /// Works in the reverse direction: an edit view model becomes a DefaultPricing domain
        /// object. Which fields carry over depends on the mapper's configuration. The only check
        /// here is the null check.
        /// </summary>
        public DefaultPricing Parse(EditDefaultPricingViewModel viewModel)
        {
            if (viewModel == null) {
                throw new ArgumentNullException(nameof(viewModel));
            }

            return _mapper.Map<DefaultPricing>(viewModel);
        }

        /// <summary>
        /// Same as the DefaultPricing Parse, producing an InstancePricing from its edit view model.
        /// </summary>
        public InstancePricing Parse(EditInstancePricingViewModel viewModel)
        {
            if (viewModel == null) {
                throw new ArgumentNullException(nameof(viewModel));
            }

            return _mapper.Map<InstancePricing>(viewModel);
        }

        /// <summary>
        /// Charge back by group follows the shared paging rules, but its links carry only page and
        /// pageSize, because there are no filter or search values to keep.
        /// </summary>
        public IPagedResource Create(IPagedList<GroupChargeBack> groups)
        {
            // Null is rejected before mapping. There is no parameters object here, so this is the
            // only check.
            if (groups == null) {
                throw new ArgumentNullException(nameof(groups));
            }

            var resource = _mapper.Map<List<GroupChargeBackViewModel>>(groups)
                .ToPagedResourceCollection(groups.Total, groups.Page, groups.PageSize, "Groups");

            //Links

            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetChargeBackResultsByGroup", new {
                        controller = "ChargeBack",
                        page = groups.Page,
                        pageSize = groups.PageSize
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetChargeBackResultsByGroup", new {
                        controller = "ChargeBack",
                        page = 1,
                        pageSize = groups.PageSize
                    }),
                    "first"),
                new(
                    groups.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetChargeBackResultsByGroup", new {
                            controller = "ChargeBack",
                            page = groups.Page - 1,
                            pageSize = groups.PageSize
                        })
                        : null,
                    "prev"),
                new(
                    groups.HasNextPage
                        ? _urlHelper.Link("Hre.GetChargeBackResultsByGroup", new {
                            controller = "ChargeBack",
                            page = groups.Page + 1,
                            pageSize = groups.PageSize
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetChargeBackResultsByGroup", new {
                        controller = "ChargeBack",
                        page = groups.TotalPages > 0 ? groups.TotalPages : 1,
                        pageSize = groups.PageSize
                    }),
                    "last")
            };

            return resource;
        }

        /// <summary>
        /// Charge back by system follows the same paging rules as charge back by group. It differs
        /// only in the route name, Hre.GetChargeBackResultsBySystem, and the Systems string passed
        /// to the extension.
        /// </summary>
        public IPagedResource Create(IPagedList<SystemChargeBack> systems)
        {
            if (systems == null) {
                throw new ArgumentNullException(nameof(systems));
            }

            // Total, Page and PageSize come from systems, so all five links describe the page that
            // was fetched.
            var resource = _mapper.Map<List<SystemChargeBackViewModel>>(systems)
                .ToPagedResourceCollection(systems.Total, systems.Page, systems.PageSize, "Systems");

            //Links

            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetChargeBackResultsBySystem", new {
                        controller = "ChargeBack",
                        page = systems.Page,
                        pageSize = systems.PageSize
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetChargeBackResultsBySystem", new {
                        controller = "ChargeBack",
                        page = 1,
                        pageSize = systems.PageSize
                    }),
                    "first"),
                new(
                    systems.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetChargeBackResultsBySystem", new {
                            controller = "ChargeBack",
                            page = systems.Page - 1,
                            pageSize = systems.PageSize
                        })
                        : null,
                    "prev"),
                new(
                    systems.HasNextPage
                        ? _urlHelper.Link("Hre.GetChargeBackResultsBySystem", new {
                            controller = "ChargeBack",
                            page = systems.Page + 1,
                            pageSize = systems.PageSize
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetChargeBackResultsBySystem", new {
                        controller = "ChargeBack",
                        page = systems.TotalPages > 0 ? systems.TotalPages : 1,
                        pageSize = systems.PageSize
                    }),
                    "last")
            };

            return resource;
        }

        /// <summary>
        /// Summary of charge back by group for a top N request. It takes a plain IEnumerable and an
        /// int, so a call with an IPagedList and no topN still reaches the paged overload above.
        /// The topN value goes into the self link, so following it repeats the request with the
        /// same topN.
        /// </summary>
        public ResourceCollection<GroupChargeBackViewModel> Create(IEnumerable<GroupChargeBack> groups, int topN)
        {
            if (groups == null) {
                throw new ArgumentNullException(nameof(groups));
            }

            // The groups are mapped to the same GroupChargeBackViewModel as in the paged overload,
            // but wrapped as a plain collection with no paging metadata.
            var collection = _mapper.Map<List<GroupChargeBackViewModel>>(groups)
                .ToResourceCollection("ChargeBackSummary");

            //Links
            collection.Links.Add(new Link(_urlHelper.Link("Hre.GetChargeBackResultsSummary", new {
                controller = "ChargeBack",
                topN
            }), "self"));

            return collection;
        }

        /// <summary>
        /// Reclamation by group uses the shared paging rules with page and pageSize only, as charge
        /// back does.
        /// </summary>
        public IPagedResource Create(IPagedList<ReclamationByGroup> groups)
        {
            // Null is rejected before any mapping or link building starts.
            if (groups == null) {
                throw new ArgumentNullException(nameof(groups));
            }

            // Total, Page and PageSize come from the paged list, as in the charge back overloads,
            // and the Links assigned below replace any existing ones.
            var resource = _mapper.Map<List<ReclamationByGroupViewModel>>(groups)
                .ToPagedResourceCollection(groups.Total, groups.Page, groups.PageSize, "Groups");

            //Links

            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetReclamationByGroup", new {
                        controller = "Reclamation",
                        page = groups.Page,
                        pageSize = groups.PageSize
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetReclamationByGroup", new {
                        controller = "Reclamation",
                        page = 1,
                        pageSize = groups.PageSize
                    }),
                    "first"),
                new(
                    groups.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetReclamationByGroup", new {
                            controller = "Reclamation",
                            page = groups.Page - 1,
                            pageSize = groups.PageSize
                        })
                        : null,
                    "prev"),
                new(
                    groups.HasNextPage
                        ? _urlHelper.Link("Hre.GetReclamationByGroup", new {
                            controller = "Reclamation",
                            page = groups.Page + 1,
                            pageSize = groups.PageSize
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetReclamationByGroup", new {
                        controller = "Reclamation",
                        page = groups.TotalPages > 0 ? groups.TotalPages : 1,
                        pageSize = groups.PageSize
                    }),
                    "last")
            };

            return resource;
        }

        /// <summary>
        /// Reclamation by system mirrors reclamation by group. Only the route name,
        /// Hre.GetReclamationBySystem, and the Systems string differ.
        /// </summary>
        public IPagedResource Create(IPagedList<ReclamationBySystem> systems)
        {
            if (systems == null) {
                throw new ArgumentNullException(nameof(systems));
            }

            // The metadata and link page numbers come from systems. Filter and search values do
            // not appear in these links.
            var resource = _mapper.Map<List<ReclamationBySystemViewModel>>(systems)
                .ToPagedResourceCollection(systems.Total, systems.Page, systems.PageSize, "Systems");

            //Links

            resource.Links = new List<Link> {
                new(_urlHelper.Link("Hre.GetReclamationBySystem", new {
                        controller = "Reclamation",
                        page = systems.Page,
                        pageSize = systems.PageSize
                    }),
                    "self"),
                new(
                    _urlHelper.Link("Hre.GetReclamationBySystem", new {
                        controller = "Reclamation",
                        page = 1,
                        pageSize = systems.PageSize
                    }),
                    "first"),
                new(
                    systems.HasPreviousPage
                        ? _urlHelper.Link("Hre.GetReclamationBySystem", new {
                            controller = "Reclamation",
                            page = systems.Page - 1,
                            pageSize = systems.PageSize
                        })
                        : null,
                    "prev"),
                new(
                    systems.HasNextPage
                        ? _urlHelper.Link("Hre.GetReclamationBySystem", new {
                            controller = "Reclamation",
                            page = systems.Page + 1,
                            pageSize = systems.PageSize
                        })
                        : null,
                    "next"),
                new(
                    _urlHelper.Link("Hre.GetReclamationBySystem", new {
                        controller = "Reclamation",
                        page = systems.TotalPages > 0 ? systems.TotalPages : 1,
                        pageSize = systems.PageSize
                    }),
                    "last")
            };

            return resource;
        }

        /// <summary>
        /// Top N reclamation. As with the charge back summary, topN goes into the self link so the
        /// link repeats the same request, and an int parameter keeps this overload apart from the
        /// paged one.
        /// </summary>
        public ResourceCollection<ReclamationByTopnViewModel> Create(IEnumerable<ReclamationByTopn> groups, int topN)
        {
            if (groups == null) {
                throw new ArgumentNullException(nameof(groups));
            }

            // The whole sequence is mapped in one Map call and wrapped as a plain collection. One
            // self link is appended afterwards.
            var collection = _mapper.Map<List<ReclamationByTopnViewModel>>(groups).ToResourceCollection("Groups");

            //Links
            collection.Links.Add(new Link(_urlHelper.Link("Hre.GetReclamationByTopn", new {
                controller = "Reclamation",
                topN
            }), "self"));

            return collection;
        }

        /// <summary>
        /// A single reclamation total is mapped and returned with no links added, unlike every
        /// other Create here.
        /// </summary>
        public ReclamationByTotalViewModel Create(ReclamationByTotal model)
        {
            // Null is rejected here as in every other overload.
            if (model == null) {
                throw new ArgumentNullException(nameof(model));
            }

            return _mapper.Map<ReclamationByTotalViewModel>(model);
        }
    }
}
