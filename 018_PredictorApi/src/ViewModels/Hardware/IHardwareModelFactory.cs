using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Hal;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Hardware;
using Predictor.Models.Hardware;
using Core.Api.Controllers.Query;

namespace Predictor.Api.ViewModels.Hardware
{
    /// <summary>
    /// Factory of view models for the web api <see cref="IHardwareController"/> implementation.
    /// </summary>
    public interface IHardwareModelFactory
    {
        /// <summary>
        /// Creates a collection of view models from the specified cpu definition and query parameters.
        /// </summary>
        /// <param name="definitions">Models representing the cpu definition.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created view model collection.</returns>
        IPagedResource Create(IPagedList<CpuDefinition> definitions, GetHardwareDefinitionParameters parameters);
        /// <summary>
        /// Creates a collection of view models from the specified instance definition and query parameters.
        /// </summary>
        /// <param name="definitions">Models representing the instance definition.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created view model collection.</returns>
        IPagedResource Create(IPagedList<InstanceDefinition> definitions, GetHardwareDefinitionParameters parameters);
        /// <summary>
        /// Creates a cpu view model from the specified cpu definition.
        /// </summary>
        /// <param name="definition">Model representing the cpu definition.</param>
        /// <returns>Created view model.</returns>
        CpuDefinitionViewModel Create(CpuDefinition definition);
        /// <summary>
        /// Creates a instance view model from the specified instance definition.
        /// </summary>
        /// <param name="definition">Model representing the instance definition.</param>
        /// <returns>Created view model.</returns>
        InstanceDefinitionViewModel Create(InstanceDefinition definition);

        /// <summary>
        /// Creates a collection of view models from the specified controller definition and query parameters.
        /// </summary>
        /// <param name="definitions">Models representing the controller definition.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created view model collection.</returns>
        IPagedResource Create(IPagedList<ControllerDefinition> definitions, GetHardwareDefinitionParameters parameters);
        /// <summary>
        /// Creates a controller view model from the specified controller definition.
        /// </summary>
        /// <param name="definition">Model representing the controller definition.</param>
        /// <returns>Created view model.</returns>
        ControllerDefinitionViewModel Create(ControllerDefinition definition);
        /// <summary>
        /// Parses a given view model to an controller definition input model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <param name="existing">Existing controller definition to modify in place.</param>
        /// <returns>controller definition input Model</returns>
        ControllerDefinition Parse(EditControllerDefinitionInputViewModel viewModel, ControllerDefinition existing = null);

        /// <summary>
        /// Creates a collection of view models from the specified disk definition and query parameters.
        /// </summary>
        /// <param name="definitions">Models representing the disk definition.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created view model collection.</returns>
        IPagedResource Create(IPagedList<DiskDefinition> definitions, GetHardwareDefinitionParameters parameters);
        /// <summary>
        /// Creates a disk view model from the specified disk definition.
        /// </summary>
        /// <param name="definition">Model representing the disk definition.</param>
        /// <returns>Created view model.</returns>
        DiskDefinitionViewModel Create(DiskDefinition definition);
        /// <summary>
        /// Parses a given view model to an disk definition input model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <param name="existing">Existing disk definition to modify in place.</param>
        /// <returns>disk definition input Model</returns>
        DiskDefinition Parse(EditDiskDefinitionInputViewModel viewModel, DiskDefinition existing = null);

        /// <summary>
        /// Parses a given view model to an Hardware definition model.
        /// </summary>
        /// <typeparam name="TViewModel">Type of input view model.</typeparam>
        /// <typeparam name="TModel">Type of model to return.</typeparam>
        /// <param name="parameters">Parameters to parse.</param>
        /// <returns>Hardware definition Model</returns>
        FilteringConstraints<TModel> Parse<TViewModel, TModel>(IFilterParameters parameters);
        /// <summary>
        /// Parses a given sort parameters dto to a constraint.
        /// </summary>
        /// <param name="parameters">DTO to parse.</param>
        /// <returns>Sorting constraints.</returns>
        SortingConstraints Parse(ISortParameters parameters);
        /// <summary>
        /// Parses a given view model to an cpu definition input model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <param name="existing">Existing cpu definition to modify in place.</param>
        /// <returns>cpu definition input Model</returns>
        CpuDefinition Parse(EditCpuDefinitionInputViewModel viewModel, CpuDefinition existing = null);
        /// <summary>
        /// Parses a given view model to an instance definition input model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <param name="existing">Existing instance definition to modify in place.</param>
        /// <returns>instance definition input Model</returns>
        InstanceDefinition Parse(EditInstanceDefinitionInputViewModel viewModel, InstanceDefinition existing = null);
    }
}
