/*
 * Turns validation queries and results into API output. Parse converts paging parameters into
 * filtering constraints over extended systems. The Create overloads wrap systems, controller and
 * disk profiles, and workloads into named HAL resource collections with links, or turn
 * ValidationResult objects into per-field error models. Every link is generated from a named route
 * with command "Validation", the plan id, and the step and event from the parameters, so a client
 * following a link stays on the same validation step and event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Core.Api.Controllers.Query;
using Core.Extensions;
using Core.Filtering;
using Core.Paging;
using Hal;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Predictor.Api.ViewModels.Profile;
using Predictor.Extensions;
using Predictor.Models.Profile;
using Predictor.Models.Validation;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels.Systems;
using Shared.Models;

namespace Predictor.Api.ViewModels.Validation
{
    public class ValidationModelFactory : IValidationModelFactory
    {
        /// <summary>
        /// Generates absolute URLs from named routes for every link the factory emits.
        /// </summary>
        private readonly IUrlHelper _urlHelper;
        private readonly IFilterParser _filterParser;
        /// <summary>
        /// Converts each extended system into its view model for the system collections.
        /// </summary>
        private readonly Shared.Api.ViewModels.Systems.ISystemModelFactory _systemModelFactory;
        /// <summary>
        /// Converts controller and disk profiles, paired with the system id, into view models.
        /// </summary>
        private readonly IProfileModelFactory _profileModelFactory;
        
        /// <summary>
        /// All four collaborators are required; a null one throws ArgumentNullException here rather
        /// than failing later inside a Create call.
        /// </summary>
        public ValidationModelFactory(IUrlHelper urlHelper, IFilterParser filterParser, Shared.Api.ViewModels.Systems.ISystemModelFactory systemModelFactory, IProfileModelFactory profileModelFactory)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
            _filterParser = filterParser ?? throw new ArgumentNullException(nameof(filterParser));
            _systemModelFactory = systemModelFactory ?? throw new ArgumentNullException(nameof(systemModelFactory));
            _profileModelFactory = profileModelFactory ?? throw new ArgumentNullException(nameof(profileModelFactory));
        }

        /// <summary>
        /// Returns the constraints parsed from Filter, narrowed by SearchQuery when one is given;
        /// parsing uses SystemViewModel property names and maps them onto IExtendedSystem.
        /// </summary>
        public FilteringConstraints<IExtendedSystem> Parse(
            PagedValidationParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var constraints = _filterParser.Parse<SystemViewModel, IExtendedSystem>(parameters.Filter);

            // The search query is folded in as a Name filter string and ANDed onto the existing
            // constraints, e.g. SearchQuery "web" is parsed from "Name=@web"; a null or empty
            // query adds nothing.
            if (!string.IsNullOrEmpty(parameters.SearchQuery))
            {
                constraints.And(_filterParser.Parse<SystemViewModel, IExtendedSystem>(
                    string.Format("Name=@{0}", parameters.SearchQuery)).AsExpression());
            }

            return constraints;
        }

        /// <summary>
        /// Wraps one page of systems in a paged "Systems" collection carrying the list's total,
        /// page and page size, plus self, first, prev, next and last links that repeat the search
        /// query, filter, step and event, so navigation keeps them.
        /// </summary>
        public IPagedResource Create(IPagedList<IExtendedSystem> systems, int planId, PagedValidationParameters parameters)
        {
            if (systems == null) throw new ArgumentNullException(nameof(systems));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var resource = systems.Select(x => _systemModelFactory.Create(x)).ToPagedResourceCollection(systems.Total, systems.Page, systems.PageSize, "Systems");

            // prev and next get a null href when there is no such page, and last falls back to
            // page 1 when TotalPages is 0, so an empty result still links to a valid page; e.g.
            // page 2 of 3 gives prev 1, next 3, last 3. The @ in @event is needed because event is
            // a C# keyword, and the route value is still named event.
            resource.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Predictor.ValidatePlanGetSystems", new { command = "Validation", planId = planId, searchQuery = parameters.SearchQuery, pageSize = systems.PageSize, page = systems.Page, filter = parameters.Filter, step = parameters.Step, @event = parameters.Event }), "self"),
                new Link(_urlHelper.Link("Predictor.ValidatePlanGetSystems", new { command = "Validation", planId = planId, searchQuery = parameters.SearchQuery, pageSize = systems.PageSize, page = 1, filter = parameters.Filter, step = parameters.Step, @event = parameters.Event }), "first"),
                new Link(systems.HasPreviousPage ? _urlHelper.Link("Predictor.ValidatePlanGetSystems", new { command = "Validation", planId = planId, searchQuery = parameters.SearchQuery, pageSize = systems.PageSize, page = systems.Page - 1, filter = parameters.Filter, step = parameters.Step, @event = parameters.Event }) : null, "prev"),
                new Link(systems.HasNextPage ? _urlHelper.Link("Predictor.ValidatePlanGetSystems", new { command = "Validation", planId = planId, searchQuery = parameters.SearchQuery, pageSize = systems.PageSize, page = systems.Page + 1, filter = parameters.Filter, step = parameters.Step, @event = parameters.Event  }) : null, "next"),
                new Link(_urlHelper.Link("Predictor.ValidatePlanGetSystems", new { command = "Validation", planId = planId, searchQuery = parameters.SearchQuery, pageSize = systems.PageSize, page = systems.TotalPages > 0 ? systems.TotalPages : 1, filter = parameters.Filter, step = parameters.Step, @event = parameters.Event }), "last")
            };

            return resource;
        }

        /// <summary>
        /// Builds an unpaged "Systems" collection for hostId with a single self link; an empty
        /// hostId is rejected like a null one, with ArgumentNullException.
        /// </summary>
        public IResourceCollection Create(IList<IExtendedSystem> systems, int planId, string hostId, ValidationParameters parameters)
        {
            if (systems == null) throw new ArgumentNullException(nameof(systems));
            if (string.IsNullOrEmpty(hostId)) throw new ArgumentNullException(nameof(hostId));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var resource = systems.Select(x => _systemModelFactory.Create(x)).ToResourceCollection("Systems");

            resource.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Predictor.ValidatePlanGetVirtualMachines", new { command = "Validation", planId = planId, hostId = hostId, step = parameters.Step, @event = parameters.Event }), "self"),
            };

            return resource;
        }

        /// <summary>
        /// Flattens each ValidationResult into one entry per member name, then groups entries by
        /// step, event and field, so each field at a given step and event gets one model listing
        /// all its messages; results with no member names yield nothing.
        /// </summary>
        public IList<IInvalidModelErrorViewModel> Create(IEnumerable<ValidationResult> results)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));

            // The model type follows the key: Step and Event both set gives
            // InvalidModelEventErrorViewModel, Step alone gives InvalidModelStepErrorViewModel,
            // and anything else gives the base model, even when only Event is set. E.g. two
            // messages for field Name at step 1, event 2 become one event model whose Errors holds
            // both.
            return results
                .SelectMany(x => x.MemberNames.Select(m =>
                {
                    // The event result type is tested before the step result type; any other
                    // result carries neither Step nor Event.
                    var validationResult = x as SolveModelEventValidationResult;
                    if (validationResult != null)
                    {
                        // All three branches build anonymous objects with identical property names
                        // and types, so they share one type, which both the conditional expression
                        // and the GroupBy key depend on.
                        return new
                        {
                            Step = (int?) validationResult.Step,
                            Event = (int?) validationResult.Event,
                            Field = m,
                            Error = x.ErrorMessage
                        };
                    }

                    var s = x as SolveModelStepValidationResult;
                    return s != null
                        ? new {Step = (int?) s.Step, Event = (int?) null, Field = m, Error = x.ErrorMessage}
                        : new {Step = (int?) null, Event = (int?) null, Field = m, Error = x.ErrorMessage};
                }))
                .GroupBy(x => new {x.Step, x.Event, x.Field})
                .Select(x => x.Key.Step.HasValue && x.Key.Event.HasValue
                    ? (IInvalidModelErrorViewModel) new InvalidModelEventErrorViewModel
                    {
                        Step = x.Key.Step,
                        Event = x.Key.Event,
                        Field = x.Key.Field,
                        Errors = x.Select(p => p.Error).ToList()
                    }
                    : x.Key.Step.HasValue
                        ? new InvalidModelStepErrorViewModel
                        {
                            Step = x.Key.Step,
                            Field = x.Key.Field,
                            Errors = x.Select(p => p.Error).ToList()
                        }
                        : new InvalidModelErrorViewModel
                        {
                            Field = x.Key.Field,
                            Errors = x.Select(p => p.Error).ToList()
                        })
                .ToList();
        }

        /// <summary>
        /// Maps each controller profile together with systemId into a "Controllers" collection with
        /// one self link; an empty systemId throws just as a null one does.
        /// </summary>
        public IResourceCollection Create(IList<ControllerProfile> controllers, int planId, string systemId, ValidationParameters parameters)
        {
            if (controllers == null) throw new ArgumentNullException(nameof(controllers));
            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var resource = controllers.Select(x => _profileModelFactory.Create(x, systemId)).ToResourceCollection("Controllers");

            resource.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Predictor.ValidatePlanGetControllers", new { command = "Validation", planId = planId, systemId = systemId, step = parameters.Step, @event = parameters.Event }), "self")
            };

            return resource;
        }

        /// <summary>
        /// Works like the controller overload, producing a "Disks" collection linked to the disks
        /// route.
        /// </summary>
        public IResourceCollection Create(IList<DiskProfile> disks, int planId, string systemId, ValidationParameters parameters)
        {
            if (disks == null) throw new ArgumentNullException(nameof(disks));
            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var resource = disks.Select(x => _profileModelFactory.Create(x, systemId)).ToResourceCollection("Disks");

            resource.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Predictor.ValidatePlanGetDisks", new { command = "Validation", planId = planId, systemId = systemId, step = parameters.Step, @event = parameters.Event }), "self")
            };

            return resource;
        }

        /// <summary>
        /// Lists the workloads of one set in a "Workloads" collection, each tagged with the set's
        /// name; a null entry in Workloads yields a view model with a null Name rather than an
        /// exception.
        /// </summary>
        public IResourceCollection Create(WorkloadSet workloadSet, int planId, string systemId, ValidationParameters parameters)
        {
            if (workloadSet == null) throw new ArgumentNullException(nameof(workloadSet));
            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var resource = workloadSet.Workloads.Select(x => new WorkloadViewModel() { Name = x?.Name, WorkloadSet = workloadSet.Name }).ToResourceCollection("Workloads");

            resource.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Predictor.ValidatePlanGetWorkloads", new { command = "Validation", planId = planId, systemId = systemId, step = parameters.Step, @event = parameters.Event }), "self")
            };

            return resource;
        }
    }
}
