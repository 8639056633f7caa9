/*
 * Turns prediction plan models into HAL view models with self links, and parses incoming view
 * models and filter strings into model objects. AutoMapper does all member copying. The factory
 * adds argument checks, HAL links built from named routes through IUrlHelper, and delegation to
 * IFilterParser. It holds no state beyond its three injected services, each of which must be
 * non-null at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hal;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Core.Api.Controllers.Query;
using Core.Filtering;
using Predictor.Api.Controllers.Query;
using PredictionPlan = Predictor.Models.Plan.PredictionPlan;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanModelFactory : IPlanModelFactory
    {
        private readonly IUrlHelper _urlHelper;
        private readonly AutoMapper.IMapper _mapper;
        private readonly IFilterParser _filterParser;

        public PlanModelFactory(IUrlHelper urlHelper, AutoMapper.IMapper mapper, IFilterParser filterParser)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _filterParser = filterParser ?? throw new ArgumentNullException(nameof(filterParser));
        }

        /// <summary>
        /// When an existing plan is given, the view model's values are mapped onto that same
        /// instance, and that instance is returned. Without one, a new plan is created.
        /// </summary>
        public PredictionPlan Parse(EditPredictionPlanViewModel viewModel, PredictionPlan existing = null)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            if (existing != null)
            {
                return _mapper.Map(viewModel, existing);
            }

            return _mapper.Map<PredictionPlan>(viewModel);
        }

        public PredictionPlanViewModel Create(PredictionPlan model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var viewModel = _mapper.Map<PredictionPlanViewModel>(model);

            // The self link points at the Predictor.PlansById route for this plan's Id.
            viewModel.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Predictor.PlansById", new { controller = "Plans", id = model.Id }),
                    "self")
            };

            return viewModel;
        }

        public ResourceCollection<PredictionPlanOverviewViewModel> Create(IEnumerable<PredictionPlan> plans,
            PredictionPlanParameters parameters)
        {
            if (plans == null)
            {
                throw new ArgumentNullException(nameof(plans));
            }
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Each plan becomes an overview resource with its own self link, and
            // ToResourceCollection then wraps them under the name Plans.
            var collection = plans
                .Select(x =>
                {
                    var resource = _mapper.Map<PredictionPlanOverviewViewModel>(x);
                    resource.Links = new List<Link>
                    {
                        new Link(_urlHelper.Link("Predictor.PlansById", new { controller = "Plans", id = x.Id }),
                            "self")
                    };
                    return resource;
                })
                .ToResourceCollection("Plans");

            // The collection's own self link targets the Predictor.Plans route and repeats the
            // request's filter and sort values.
            collection.Links.Add(new Link(
                _urlHelper.Link("Predictor.Plans", new { controller = "Plans", filter = parameters.Filter, sort = parameters.Sort }),
                "self"));

            return collection;
        }

        /// <summary>
        /// Returns null rather than a constraint when no filter text is given, so callers must
        /// treat null as no filtering. TViewModel is passed straight to the parser together with
        /// PredictionPlan.
        /// </summary>
        public FilteringConstraints<PredictionPlan> Parse<TViewModel>(IFilterParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (string.IsNullOrEmpty(parameters.Filter))
            {
                return null;
            }

            return _filterParser.Parse<TViewModel, PredictionPlan>(parameters.Filter);
        }

        /// <summary>
        /// Demand plans are always mapped into a new model; unlike the plan overload, there is no
        /// existing instance to update.
        /// </summary>
        public Models.Plan.DemandPlan Parse(DemandPlanViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            return _mapper.Map<Models.Plan.DemandPlan>(viewModel);
        }
    }
}
