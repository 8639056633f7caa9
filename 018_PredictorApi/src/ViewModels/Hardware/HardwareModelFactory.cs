/*
 * Converts hardware domain models (CPU, instance, controller and disk definitions) into HAL view
 * models with hypermedia links, and converts edit input and query strings back into domain models
 * and filter and sort constraints. Each paged Create maps every item through a per-item creator
 * and wraps the results in a paged collection. It then attaches self, first, prev, next and last
 * links built from a named route that carries the page, page size, filter and sort. Single-item
 * creators map with AutoMapper and add a self link by id. The Parse overloads either map input
 * onto an existing entity or build a new one. The class holds only its three injected services, so
 * calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AutoMapper;

using Hal;

using Core.Api.Controllers.Query;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;

using Hal.Extensions;

using Microsoft.AspNetCore.Mvc;

using Predictor.Api.Controllers.Query;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware;

public class HardwareModelFactory : IHardwareModelFactory
{
    /// <summary>
    /// Builds every link from a route name plus route values; IUrlHelper.Link returns an absolute
    /// URL.
    /// </summary>
    private readonly IUrlHelper _urlHelper;
    /// <summary>
    /// Carries all domain-to-view-model and input-to-domain conversions; which members are copied
    /// is decided by its configuration, not here.
    /// </summary>
    private readonly IMapper _mapper;
    /// <summary>
    /// Used only by the generic filter Parse.
    /// </summary>
    private readonly IFilterParser _filterParser;

    /// <summary>
    /// Null checks here make a missing dependency fail when the factory is built rather than on the
    /// first request that needs it.
    /// </summary>
    public HardwareModelFactory(IUrlHelper urlHelper, IMapper mapper, IFilterParser filterParser)
    {
        _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        _filterParser = filterParser ?? throw new ArgumentNullException(nameof(filterParser));
    }

    /// <summary>
    /// CPU lists use the lighter CpuDefinitionOverviewViewModel per item (via CreateCpuOverview),
    /// not the full view model that the single-item Create returns.
    /// </summary>
    public IPagedResource Create(IPagedList<CpuDefinition> definitions, GetHardwareDefinitionParameters parameters)
    {
        if (definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        // Total, Page and PageSize are copied from the source list, so the collection reports the
        // paging of the query, not the count of mapped items; "Cpu" is the collection name.
        var resource = definitions.Select(CreateCpuOverview).ToPagedResourceCollection(definitions.Total, definitions.Page, definitions.PageSize, "Cpu");
        // Every link repeats filter and sort so paging keeps the same query. On page 3 of 5, prev
        // is page 2, next page 4 and last page 5. On page 1 prev has a null href, and on the final
        // page next has a null href. With no results TotalPages is 0, so last falls back to page 1
        // and matches first.
        resource.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetAllCpuDefinitions", new { Controller = "Cpu", pageSize = definitions.PageSize, page = definitions.Page, filter = parameters.Filter, sort = parameters.Sort }), "self"),
            new(_urlHelper.Link("Predictor.GetAllCpuDefinitions", new { Controller = "Cpu", sort = parameters.Sort, pageSize = definitions.PageSize, page = 1, filter = parameters.Filter }), "first"),
            new(definitions.HasPreviousPage ? _urlHelper.Link("Predictor.GetAllCpuDefinitions", new { Controller = "Cpu", sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page - 1, filter = parameters.Filter }) : null, "prev"),
            new(definitions.HasNextPage ? _urlHelper.Link("Predictor.GetAllCpuDefinitions", new { Controller = "Cpu", sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page + 1, filter = parameters.Filter }) : null, "next"),
            new(_urlHelper.Link("Predictor.GetAllCpuDefinitions", new { Controller = "Cpu", sort = parameters.Sort, pageSize = definitions.PageSize, page = (definitions.TotalPages > 0) ? definitions.TotalPages : 1, filter = parameters.Filter }), "last"),
        };

        return resource;
    }

    /// <summary>
    /// Same paging and link pattern as the CPU list, using the instance routes and
    /// InstanceDefinitionOverviewViewModel items.
    /// </summary>
    public IPagedResource Create(IPagedList<InstanceDefinition> definitions, GetHardwareDefinitionParameters parameters)
    {
        if (definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        var resource = definitions.Select(CreateInstanceOverview).ToPagedResourceCollection(definitions.Total, definitions.Page, definitions.PageSize, "Instances");

        resource.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetAllInstanceDefinitions", new { Controller = "Instances", pageSize = definitions.PageSize, page = definitions.Page, filter = parameters.Filter, sort = parameters.Sort }), "self"),
            new(_urlHelper.Link("Predictor.GetAllInstanceDefinitions", new { Controller = "Instances", sort = parameters.Sort, pageSize = definitions.PageSize, page = 1, filter = parameters.Filter }), "first"),
            new(definitions.HasPreviousPage ? _urlHelper.Link("Predictor.GetAllInstanceDefinitions", new { Controller = "Instances", sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page - 1, filter = parameters.Filter }) : null, "prev"),
            new(definitions.HasNextPage ? _urlHelper.Link("Predictor.GetAllInstanceDefinitions", new { Controller = "Instances", sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page + 1, filter = parameters.Filter }) : null, "next"),
            new(_urlHelper.Link("Predictor.GetAllInstanceDefinitions", new { Controller = "Instances", sort = parameters.Sort, pageSize = definitions.PageSize, page = (definitions.TotalPages > 0) ? definitions.TotalPages : 1, filter = parameters.Filter }), "last"),
        };

        return resource;
    }

    /// <summary>
    /// Returns the full CPU view model for single-resource responses, with a self link that points
    /// at the definition's own id.
    /// </summary>
    public CpuDefinitionViewModel Create(CpuDefinition definition)
    {
        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        var viewModel = _mapper.Map<CpuDefinitionViewModel>(definition);

        viewModel.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetCpuDefinitionById", new { Controller = "Cpu", id = definition.Id }), "self"),
        };

        return viewModel;
    }

    /// <summary>
    /// Full instance view model with a self link by id; lists use CreateInstanceOverview instead.
    /// </summary>
    public InstanceDefinitionViewModel Create(InstanceDefinition definition)
    {
        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        var viewModel = _mapper.Map<InstanceDefinitionViewModel>(definition);

        viewModel.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetInstanceDefinitionById", new { Controller = "Instances", id = definition.Id }), "self"),
        };

        return viewModel;
    }

    /// <summary>
    /// Unlike the CPU and instance lists, items here go through Create(ControllerDefinition). The
    /// method group resolves to that overload from the list's element type, so each item is a full
    /// view model carrying its own self link.
    /// </summary>
    public IPagedResource Create(IPagedList<ControllerDefinition> definitions, GetHardwareDefinitionParameters parameters)
    {
        if (definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        // One constant serves as both the route's Controller value and the collection name, so the
        // two cannot drift apart.
        const string controller = "Controllers";

        var resource = definitions.Select(Create).ToPagedResourceCollection(definitions.Total, definitions.Page, definitions.PageSize, controller);
        resource.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetAllControllerDefinitions", new { Controller = controller, pageSize = definitions.PageSize, page = definitions.Page, filter = parameters.Filter, sort = parameters.Sort }), "self"),
            new(_urlHelper.Link("Predictor.GetAllControllerDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = 1, filter = parameters.Filter }), "first"),
            new(definitions.HasPreviousPage ? _urlHelper.Link("Predictor.GetAllControllerDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page - 1, filter = parameters.Filter }) : null, "prev"),
            new(definitions.HasNextPage ? _urlHelper.Link("Predictor.GetAllControllerDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page + 1, filter = parameters.Filter }) : null, "next"),
            new(_urlHelper.Link("Predictor.GetAllControllerDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = (definitions.TotalPages > 0) ? definitions.TotalPages : 1, filter = parameters.Filter }), "last"),
        };

        return resource;
    }

    /// <summary>
    /// Maps one controller definition and adds its self link; also used per item by the paged
    /// overload above.
    /// </summary>
    public ControllerDefinitionViewModel Create(ControllerDefinition definition)
    {
        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        const string controller = "Controllers";

        var viewModel = _mapper.Map<ControllerDefinitionViewModel>(definition);

        viewModel.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetControllerDefinitionById", new { Controller = controller, id = definition.Id }), "self"),
        };

        return viewModel;
    }

    /// <summary>
    /// With an existing entity, AutoMapper's Map(source, destination) writes onto that object and
    /// returns it, so the caller's instance is changed in place; without one, a new
    /// ControllerDefinition is created. A null existing means create.
    /// </summary>
    public ControllerDefinition Parse(EditControllerDefinitionInputViewModel viewModel, ControllerDefinition? existing = null)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        return (existing != null)
            ? _mapper.Map(viewModel, existing)
            : _mapper.Map<ControllerDefinition>(viewModel);
    }

    /// <summary>
    /// Same paging and link pattern as the controller list, using the disk routes; each item is
    /// built by Create(DiskDefinition), so rotational items get the derived view model.
    /// </summary>
    public IPagedResource Create(IPagedList<DiskDefinition> definitions, GetHardwareDefinitionParameters parameters)
    {
        if (definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        const string controller = "Disks";

        var resource = definitions.Select(Create).ToPagedResourceCollection(definitions.Total, definitions.Page, definitions.PageSize, controller);
        resource.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetAllDiskDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page, filter = parameters.Filter }), "self"),
            new(_urlHelper.Link("Predictor.GetAllDiskDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = 1, filter = parameters.Filter }), "first"),
            new(definitions.HasPreviousPage ? _urlHelper.Link("Predictor.GetAllDiskDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page - 1, filter = parameters.Filter }) : null, "prev"),
            new(definitions.HasNextPage ? _urlHelper.Link("Predictor.GetAllDiskDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = definitions.Page + 1, filter = parameters.Filter }) : null, "next"),
            new(_urlHelper.Link("Predictor.GetAllDiskDefinitions", new { Controller = controller, sort = parameters.Sort, pageSize = definitions.PageSize, page = (definitions.TotalPages > 0) ? definitions.TotalPages : 1, filter = parameters.Filter }), "last"),
        };

        return resource;
    }

    /// <summary>
    /// Maps one disk definition, choosing the view model type from the Rotational flag, then adds a
    /// self link by id.
    /// </summary>
    public DiskDefinitionViewModel Create(DiskDefinition definition)
    {
        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        const string controller = "Disks";

        // Rotational disks map to RotationalDiskDefinitionViewModel, which the assignment shows
        // derives from DiskDefinitionViewModel. The mapping for the derived type applies, while
        // the declared return type stays the base.
        var viewModel = definition.Rotational
            ? _mapper.Map<RotationalDiskDefinitionViewModel>(definition)
            : _mapper.Map<DiskDefinitionViewModel>(definition);

        viewModel.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetDiskDefinitionById", new { Controller = controller, id = definition.Id }), "self"),
        };

        return viewModel;
    }

    /// <summary>
    /// Follows the same update-or-create rule as the controller Parse: an existing DiskDefinition
    /// is filled in place, otherwise a new one is mapped.
    /// </summary>
    public DiskDefinition Parse(EditDiskDefinitionInputViewModel viewModel, DiskDefinition? existing = null)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        return (existing != null)
            ? _mapper.Map(viewModel, existing)
            : _mapper.Map<DiskDefinition>(viewModel);
    }

    /// <summary>
    /// Returns null for a null or empty filter, meaning no filtering. Otherwise the filter parser
    /// receives both type arguments, TViewModel for the names the client uses and TModel for the
    /// model the constraints target.
    /// </summary>
    public FilteringConstraints<TModel>? Parse<TViewModel, TModel>(IFilterParameters parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        return (string.IsNullOrEmpty(parameters.Filter) == false)
            ? _filterParser.Parse<TViewModel, TModel>(parameters.Filter)
            : null;
    }

    /// <summary>
    /// Returns null when Sort is null or empty. A whitespace-only Sort passes that check and
    /// reaches the constructor as an empty string after Trim.
    /// </summary>
    public SortingConstraints? Parse(ISortParameters parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        var constraints = (string.IsNullOrEmpty(parameters.Sort) == false)
            ? new SortingConstraints(parameters.Sort.Trim())
            : null;

        // Renames are matched case-insensitively and done in place on the parsed properties: a
        // sort on "rotational" becomes "Type" and one on "userDefined" becomes "IsUserDefined",
        // while other names are left as sent. Any new API-to-model name mismatch needs another
        // loop here.
        if (constraints != null)
        {
            // The API property names and the model property names are not aligned.
            foreach (var property in constraints.Properties.Where(x => x.Name.Equals("Rotational", StringComparison.OrdinalIgnoreCase)))
            {
                property.Name = "Type";
            }
            foreach (var property in constraints.Properties.Where(x => x.Name.Equals("UserDefined", StringComparison.OrdinalIgnoreCase)))
            {
                property.Name = "IsUserDefined";
            }
        }

        return constraints;
    }

    /// <summary>
    /// Builds the per-item entry for the paged CPU list. Null checks are skipped here because the
    /// items come from a list the paged Create has already checked.
    /// </summary>
    private CpuDefinitionOverviewViewModel CreateCpuOverview(CpuDefinition definition)
    {
        const string controller = "Cpu";

        var viewModel = _mapper.Map<CpuDefinitionOverviewViewModel>(definition);

        viewModel.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetCpuDefinitionById", new { Controller = controller, id = definition.Id }), "self"),
        };

        return viewModel;
    }

    /// <summary>
    /// Builds the per-item entry for the paged instance list. It maps to the overview view model
    /// and adds a self link pointing at the single-instance route.
    /// </summary>
    private InstanceDefinitionOverviewViewModel CreateInstanceOverview(InstanceDefinition definition)
    {
        const string controller = "Instances";

        var viewModel = _mapper.Map<InstanceDefinitionOverviewViewModel>(definition);

        viewModel.Links = new List<Link>
        {
            new(_urlHelper.Link("Predictor.GetInstanceDefinitionById", new { Controller = controller, id = definition.Id }), "self"),
        };

        return viewModel;
    }

    /// <summary>
    /// An existing CpuDefinition is updated in place and returned; with no existing entity a new
    /// one is mapped from the input.
    /// </summary>
    public CpuDefinition Parse(EditCpuDefinitionInputViewModel viewModel, CpuDefinition? existing = null)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        return (existing != null)
            ? _mapper.Map(viewModel, existing)
            : _mapper.Map<CpuDefinition>(viewModel);
    }

    /// <summary>
    /// Same update-or-create rule for instance definitions: a non-null existing entity receives the
    /// input's values and is returned.
    /// </summary>
    public InstanceDefinition Parse(EditInstanceDefinitionInputViewModel viewModel, InstanceDefinition? existing = null)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        return (existing != null)
            ? _mapper.Map(viewModel, existing)
            : _mapper.Map<InstanceDefinition>(viewModel);
    }
}
