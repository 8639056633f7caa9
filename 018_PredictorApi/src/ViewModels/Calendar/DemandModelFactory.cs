/*
 * Converts between Demand models and their API forms. The Create overloads map demands to HAL view
 * models through AutoMapper and attach self links built from named routes. The Parse methods go
 * the other way: they turn edit input into a Demand, and turn query strings into filtering or
 * sorting constraints. The URL helper, mapper and filter parser are required at construction and
 * are shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Predictor.Api.Controllers.Query;
using Predictor.Models.Calendar;

namespace Predictor.Api.ViewModels.Calendar;

public class DemandModelFactory : IDemandModelFactory
{
    #region Fields

    private readonly IUrlHelper _urlHelper;
    private readonly IMapper _mapper;
    private readonly Core.Api.Controllers.Query.IFilterParser _filterParser;

    #endregion

    #region Methods

    public DemandModelFactory(IUrlHelper urlHelper, IMapper mapper, Core.Api.Controllers.Query.IFilterParser filterParser)
    {
        _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        _filterParser = filterParser ?? throw new ArgumentNullException(nameof(filterParser));
    }

    public DemandViewModel Create(Demand model)
    {
        if (model == null)
        { 
            throw new ArgumentNullException(nameof(model));
        }

        var result = _mapper.Map<DemandViewModel>(model);
        // The mapper profile ignores Links, so the self link is added here. It points at the
        // Predictor.DemandById route with this demand's id.
        result.Links = new List<Hal.Link>
        {
            new Hal.Link(_urlHelper.Link("Predictor.DemandById", new { action = "Demands", id = model.Id }), "self")
        };
        return result;
    }

    public Hal.ResourceCollection<DemandViewModel> Create(IEnumerable<Demand> demands, Controllers.Query.DemandParameters parameters)
    {
        if (demands == null)
        {
            throw new ArgumentNullException(nameof(demands));
        }
        if (parameters == null)
        { 
            throw new ArgumentNullException(nameof(parameters));
        }

        // Each item gets the same per-demand self link as the single-item Create overload.
        var viewModels = demands.Select(x =>
        {
            var result = _mapper.Map<DemandViewModel>(x);
            result.Links = new List<Hal.Link>
            {
                new Hal.Link(_urlHelper.Link("Predictor.DemandById", new { action = "Demands", id = x.Id }), "self")
            };
            return result;
        }).ToResourceCollection("Demands");
        // The collection's self link carries the request's filter and sort, so following it
        // repeats the same query.
        viewModels.Links.Add(new Hal.Link(_urlHelper.Link("Predictor.Demands", new { action = "Demands", filter = parameters.Filter, sort = parameters.Sort }), "self"));
        return viewModels;
    }

    public Demand Parse(EditDemandViewModel viewModel, Demand existing = null)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }
        // When an existing entity is given, the input is mapped onto it in place and that same
        // object is returned. Its Id survives because the profile ignores Id.
        return existing == null
            ? _mapper.Map<Demand>(viewModel)
            : _mapper.Map(viewModel, existing);
    }

    public Core.Filtering.FilteringConstraints<Demand> Parse(Core.Api.Controllers.Query.IFilterParameters parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }
        // A null or empty filter yields null, meaning no filtering. Any other string is parsed by
        // the filter parser with DemandViewModel and Demand as its type arguments.
        return string.IsNullOrEmpty(parameters.Filter)
            ? null
            : _filterParser.Parse<DemandViewModel, Demand>(parameters.Filter);
    }

    public Core.Sorting.SortingConstraints ParseSort(Core.Api.Controllers.Query.ISortParameters parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }
        // Likewise, a null or empty sort yields null. Any other string is passed unchanged to
        // SortingConstraints.
        return string.IsNullOrEmpty(parameters.Sort)
            ? null
            : new Core.Sorting.SortingConstraints(parameters.Sort);
    }

    #endregion
}
