using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Hal;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Configuration;
using Predictor.Api.ViewModels.Results;
using Predictor.Models;
using Predictor.Models.Hardware;
using Predictor.Models.Results;
using Predictor.Models.Results.Workload;
using Predictor.Models.Settings;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels;
using Shared.Api.ViewModels.Metrics;
using Shared.Models;
using Shared.Models.Metrics;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Group = Predictor.Models.Group;
using Metric = Predictor.Models.Metric;
using Core.Api.Controllers.Query;
using Breakdown = Predictor.Models.Results.Workload.Breakdown;
using IoResult = Predictor.Models.Results.IoResult;

namespace Predictor.Api.ViewModels
{
    /// <summary>
    /// Factory to map shared data models and request parameters to view models.
    /// </summary>
    public interface IModelFactory
    {
        /// <summary>
        /// Creates a view model from the specified workload results.
        /// </summary>
        /// <param name="workloadResult">Model representing the workload results.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        WorkloadResultViewModel Create(WorkloadResult workloadResult, int jobId, string systemId);

        /// <summary>
        /// Assesses the risk and creates a system risk view model from the 
        /// specified workload results.
        /// </summary>
        /// <param name="workloadRiskResults">Workload Risk Results</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        SystemRiskViewModel CreateRisk(IList<WorkloadResult> workloadRiskResults, int jobId, string systemId);

        /// <summary>
        /// Extracts the predicted throughput from the specified workload results
        /// and creates a view model from it. The predicted number of jobs is pivoted.
        /// </summary>
        /// <param name="workloadResults">List of workload results containing the number of jobs.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        SystemThroughputViewModel CreateThroughput(IList<WorkloadResult> workloadResults, int jobId, string systemId);

        /// <summary>
        /// Creates a collection of view models from the specified workload results.
        /// </summary>
        /// <param name="workloadResults">Models representing the workload results.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<Shared.Api.ViewModels.WorkloadViewModel> Create(IEnumerable<WorkloadResult> workloadResults, int jobId, string systemId);

        /// <summary>
        /// Creates a view model from the specified workload step.
        /// </summary>
        /// <param name="step">Model representing the workload step.</param>
        /// <param name="workloadName">Name of the workload.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        WorkloadStepDetailsViewModel Create(Step step, string workloadName, int jobId, string systemId);

        /// <summary>
        /// Creates a view model from the specified breakdown.
        /// </summary>
        /// <param name="breakdown">Model representing the breakdown.</param>
        /// <returns>Created view model.</returns>
        BreakdownViewModel Create(Breakdown breakdown);

        /// <summary>
        /// Creates a collection of view models from the specified workload steps.
        /// </summary>
        /// <param name="workloadSteps">Models representing the workload steps.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <param name="workloadName">Name of the workload.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<WorkloadStepViewModel> Create(IEnumerable<Step> workloadSteps, int jobId, string systemId, 
            string workloadName, WorkloadStepParameters parameters);

        /// <summary>
        /// Creates a collection of view models from the specified groups and job id.
        /// </summary>
        /// <param name="groups">Models representing groups.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<GroupViewModel> Create(IEnumerable<Group> groups, int jobId, string systemId);

        /// <summary>
        /// Creates a collection of view models from the specified groups and system id.
        /// </summary>
        /// <param name="groups">Models representing groups.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<GroupViewModel> Create(IEnumerable<Group> groups, string systemId);

        /// <summary>
        /// Creates a detailed view model from the specified group and metrics.
        /// </summary>
        /// <param name="group">Group to create view from.</param>
        /// <param name="metrics">Metrics to create view from.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        GroupDetailsViewModel Create(Group group, IEnumerable<Metric> metrics, int jobId, string systemId);

        /// <summary>
        /// Creates a detailed view model from the specified group and metrics.
        /// </summary>
        /// <param name="group">Group to create view from.</param>
        /// <param name="metrics">Metrics to create view from.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        GroupDetailsViewModel Create(Group group, IEnumerable<Metric> metrics, string systemId);

        /// <summary>
        /// Creates a collection of the detail view models from the specified metrics and group name.
        /// </summary>
        /// <param name="metrics">Metrics to create view models from.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>Created view models</returns>
        ResourceCollection<MetricViewModel> Create(IEnumerable<Metric> metrics, int jobId, string systemId, string groupName);

        /// <summary>
        /// Creates a collection of the detail view models from the specified metrics and group name.
        /// </summary>
        /// <param name="metrics">Metrics to create view models from.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>Created view models</returns>
        ResourceCollection<MetricViewModel> Create(IEnumerable<Metric> metrics, string systemId, string groupName);

        /// <summary>
        /// Creates a collection of IO view models from the specified IO results.
        /// </summary>
        /// <param name="ioResults">IOResults to create view models from.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created IO view models</returns>
        PagedResourceCollection<IoViewModel> Create(IPagedList<IoResult> ioResults, int jobId, string systemId,
            IoResultParameters parameters);

        /// <summary>
        /// Creates a MetricDataView Model from the given MetricData.
        /// </summary>
        /// <param name="metric">Metric Data.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="parameters">Parameters.</param>
        /// <returns>MetricDataViewModel</returns>
        MetricDataViewModel Create(IMetricData metric, string systemId, string groupName, GetMetricDataParameters parameters);

        /// <summary>
        /// Creates a IO view model from the specified IO result and job id.
        /// </summary>
        /// <param name="ioResult">Model representing the IO Result.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        IoViewModel Create(IoResult ioResult, int jobId, string systemId);

        /// <summary>
        /// Creates a collection of IO Overview view models from the specified IoResults and job id.
        /// </summary>
        /// <param name="ioResults">Model representing IoResults.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<IoOverviewViewModel> Create(IEnumerable<IoResult> ioResults, int jobId, string systemId);

        /// <summary>
        /// Creates a job advice view model from the specified system results.
        /// </summary>
        /// <param name="advice">Models containing system advice.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <returns>Created view model.</returns>
        JobAdviceViewModel Create(IEnumerable<SystemResult> advice, int jobId);
        
        /// <summary>
        /// Creates a collection of Workload Resource View Models from the given resources.
        /// </summary>
        /// <param name="resources">resources</param>
        /// <param name="jobId">job id</param>
        /// <param name="systemId">system id</param>
        /// <param name="workloadName">workload name</param>
        /// <param name="stepNumber">step number</param>
        /// <param name="parameters">parameters</param>
        /// <returns>WorkloadResourceViewModel Collection</returns>
        PagedResourceCollection<WorkloadResourceViewModel> Create(IPagedList<Predictor.Models.Results.Workload.Resource> resources, int jobId, string systemId,
            string workloadName, int stepNumber, WorkloadResourceParameters parameters);

        /// <summary>
        /// Creates an cpu result view model from the specified models and job id.
        /// </summary>
        /// <param name="result">Models containing the cpu result.</param>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        CpuResultViewModel Create(CpuResult result, int jobId, string systemId);

        /// <summary>
        /// Creates a collection view models from the specified point sizes.
        /// </summary>
        /// <param name="pointSizes">Models containing point sizes.</param>
        /// <returns>Created view models.</returns>
        ResourceCollection<PointSizeViewModel> Create(IEnumerable<PointSize> pointSizes);

        /// <summary>
        /// Create an enumeration of settings views.
        /// </summary>
        /// <param name="settings">Settings data.</param>
        /// <returns>Collection of settings views.</returns>
        ResourceCollection<SettingsViewModel> CreateSettings(IEnumerable<string> settings);
        /// <summary>
        /// Create a view model from calibration settings.
        /// </summary>
        /// <param name="settings">Settings to turn into a view model.</param>
        /// <returns>Settings view model.</returns>
        CalibrationSettingsViewModel Create(CalibrationSettings settings);
        /// <summary>
        /// Parses a given view model to a CalibrationSettings dto.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <returns>CalibrationSettings dto.</returns>
        CalibrationSettings Parse(CalibrationSettingsViewModel viewModel);
        /// <summary>
        /// Parses a given Notes Parameters dto to a NotePerformanceGroup FilteringConstraints.
        /// </summary>
        /// <param name="parameters">dto to parse.</param>
        /// <returns>NotePerformanceGroup FilteringConstraints.</returns>
        FilteringConstraints<TModel> Parse<TViewModel, TModel>(GetNotesParameters parameters);
        /// <summary>
        /// Parses a given sort parameters dto to a constraint.
        /// </summary>
        /// <param name="parameters">DTO to parse.</param>
        /// <returns>Sorting constraints.</returns>
        SortingConstraints Parse(ISortParameters parameters);
        /// <summary>
        /// Creates a collection of Note View Model from the given notes.
        /// </summary>
        /// <param name="notes">notes</param>
        /// <param name="jobId">job id</param>
        /// <param name="parameters">parameters</param>
        /// <returns>NoteViewModels Collection</returns>
        IResourceCollection Create(IList<Note> notes, int jobId, GetNotesParameters parameters);
        /// <summary>
        /// Creates a default time period view model from the default time period and parameters.
        /// </summary>
        /// <param name="time">Default time period.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="parameters">Parameters.</param>
        /// <returns>Default time period view model.</returns>
        DefaultTimePeriodViewModel Create(DefaultTimePeriod time, string groupName, GetDefaultTimePeriodParameters parameters);
    }
}
