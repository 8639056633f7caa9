/*
 * Holds the route names of the Predictor API as string constants. Controllers attach them to route
 * attributes, as WorkloadsController does with Name = RouteConstants.GetWorkloadResults, so code
 * can refer to a route by name instead of repeating its template. Because these are const fields,
 * their values are copied into each compiled caller, so a changed value reaches another assembly
 * only after that assembly is rebuilt. ASP.NET Core rejects at startup two attribute routes that
 * share a name but have different templates, so each value must stay unique.
 */
namespace Predictor.Api.Constants
{
    public class RouteConstants
    {
        public const string Api = "Predictor.Api";

        /// <summary>
        /// Names the workload list route Jobs/{jobId:int}/Systems/{systemId:guid}/[controller] on
        /// WorkloadsController.Get; GetWorkloadResultByName names the same path plus
        /// /{workloadName} on GetByName.
        /// </summary>
        public const string GetWorkloadResults = "Predictor.GetWorkloadResults";
        public const string GetWorkloadResultByName = "Predictor.GetWorkloadResultByName";

        /// <summary>
        /// Steps, groups and metrics of a result follow the same pattern as workloads: one name for
        /// the collection route and one for a single item looked up by number or name.
        /// </summary>
        public const string GetWorkloadResultSteps = "Predictor.GetWorkloadResultSteps";
        public const string GetWorkloadResultStepByNumber = "Predictor.GetWorkloadResultStepByNumber";

        public const string GetResultGroups = "Predictor.GetResultGroups";
        public const string GetResultGroupByName = "Predictor.GetResultGroupByName";

        public const string GetResultMetrics = "Predictor.GetResultMetrics";
        public const string GetResultMetricByName = "Predictor.GetResultMetricByName";

        /// <summary>
        /// Among the CPU and I/O result names, only I/O has a separate devices list and a by-name
        /// entry.
        /// </summary>
        public const string GetCpuResults = "Predictor.GetCpuResults";
        public const string GetIoResults = "Predictor.GetIoResults";
        public const string GetIoResultDevices = "Predictor.GetIoResultDevices";
        public const string GetIoResultByName = "Predictor.GetIoResultByName";

        /// <summary>
        /// Names for the systems of a job and for the per-system risk, throughput, workload
        /// resources and advice routes.
        /// </summary>
        public const string GetSystemsByJobId = "Predictor.GetSystemsByJobId";
        public const string GetSystemByIdForJob = "Predictor.GetSystemByIdForJob";
        public const string GetRiskByIdForSystem = "Predictor.GetRiskByIdForSystem";
        public const string GetThroughputByIdForSystem = "Predictor.GetThroughputByIdForSystem";
        public const string GetWorkloadResources = "Predictor.GetWorkloadResources";
        public const string GetAdvice = "Predictor.GetAdvice";

        /// <summary>
        /// These group and metric names lack the Result segment of the earlier pairs, so they are
        /// distinct strings; GetAggregatedMetricByName adds an aggregated variant of the by-name
        /// lookup.
        /// </summary>
        public const string GetGroups = "Predictor.GetGroups";
        public const string GetGroupByName = "Predictor.GetGroupByName";

        public const string GetMetrics = "Predictor.GetMetrics";
        public const string GetMetricByName = "Predictor.GetMetricByName";
        public const string GetAggregatedMetricByName = "Predictor.GetAggregatedMetricByName";

        // Plan jobs API
        public const string CancelJob = "Predictor.CancelJob";
        public const string ExecuteJob = "Predictor.ExecuteJob";

        public const string GetDefaultTimePeriod = "Predictor.GetDefaultTimePeriod";
        public const string GetDefaultTimePeriodForGroup = "Predictor.GetDefaultTimePeriodForGroup";

        /// <summary>
        /// Unlike most constants here, the plan route names carry no verb, so the value alone does
        /// not say which HTTP method the route serves.
        /// </summary>
        public const string Plans = "Predictor.Plans";
        public const string PlansById = "Predictor.PlansById";
        public const string UploadFile = "Predictor.UploadFile";
        public const string PlansByDemand = "Predictor.PlansByDemand";

        /// <summary>
        /// Each hardware definition kind (CPU, controller, disk, instance) gets the same five
        /// names: list all, get by id, create, update and delete. Adding a new kind means adding a
        /// matching set of five distinct values.
        /// </summary>
        public const string GetAllCpuDefinitions = "Predictor.GetAllCpuDefinitions";
        public const string GetCpuDefinitionById = "Predictor.GetCpuDefinitionById";
        public const string CreateCpuDefinition = "Predictor.CreateCpuDefinition";
        public const string UpdateCpuDefinition = "Predictor.UpdateCpuDefinition";
        public const string DeleteCpuDefinition = "Predictor.DeleteCpuDefinition";

        public const string GetAllControllerDefinitions = "Predictor.GetAllControllerDefinitions";
        public const string GetControllerDefinitionById = "Predictor.GetControllerDefinitionById";
        public const string CreateControllerDefinition = "Predictor.CreateControllerDefinition";
        public const string UpdateControllerDefinition = "Predictor.UpdateControllerDefinition";
        public const string DeleteControllerDefinition = "Predictor.DeleteControllerDefinition";

        public const string GetAllDiskDefinitions = "Predictor.GetAllDiskDefinitions";
        public const string GetDiskDefinitionById = "Predictor.GetDiskDefinitionById";
        public const string CreateDiskDefinition = "Predictor.CreateDiskDefinition";
        public const string UpdateDiskDefinition = "Predictor.UpdateDiskDefinition";
        public const string DeleteDiskDefinition = "Predictor.DeleteDiskDefinition";

        public const string GetAllInstanceDefinitions = "Predictor.GetAllInstanceDefinitions";
        public const string GetInstanceDefinitionById = "Predictor.GetInstanceDefinitionById";
        public const string CreateInstanceDefinition = "Predictor.CreateInstanceDefinition";
        public const string UpdateInstanceDefinition = "Predictor.UpdateInstanceDefinition";
        public const string DeleteInstanceDefinition = "Predictor.DeleteInstanceDefinition";

        /// <summary>
        /// CPU and instance profiles have only single-item read names, while controller and disk
        /// profiles also have list names.
        /// </summary>
        public const string GetCpuProfile = "Predictor.GetCpuProfile";
        public const string GetInstanceProfile = "Predictor.GetInstanceProfile";

        public const string GetControllerProfiles = "Predictor.GetControllerProfiles";
        public const string GetControllerProfile = "Predictor.GetControllerProfile";

        public const string GetDiskProfiles = "Predictor.GetDiskProfiles";
        public const string GetDiskProfile = "Predictor.GetDiskProfile";

        public const string GetAllSystemProfiles = "Predictor.GetAllSystemProfiles";
        public const string GetSystemProfile = "Predictor.GetSystemProfile";
        /// <summary>
        /// Editing uses one name for the whole system profile and one name for each component kind
        /// below.
        /// </summary>
        public const string EditSystemProfile = "Predictor.EditSystemProfile";

        public const string EditSystemDiskProfile = "Predictor.EditSystemDiskProfile";
        public const string EditSystemControllerProfile = "Predictor.EditSystemControllerProfile";
        public const string EditSystemCpuProfile = "Predictor.EditSystemCpuProfile";
        public const string EditSystemInstanceProfile = "Predictor.EditSystemInstanceProfile";

        /// <summary>
        /// The singular and plural forms differ by one letter; mixing them up targets the
        /// single-profile route instead of the bulk one, or the reverse.
        /// </summary>
        public const string AutoAssignSystemProfileHardware = "Predictor.AutoAssignSystemProfileHardware";
        public const string AutoAssignSystemProfilesHardware = "Predictor.AutoAssignSystemProfilesHardware";

        public const string DeleteSystemProfile = "Predictor.DeleteSystemProfile";
        public const string DeleteCpuProfile = "Predictor.DeleteCpuProfile";
        public const string DeleteInstanceProfile = "Predictor.DeleteInstanceProfile";
        public const string DeleteDiskProfile = "Predictor.DeleteDiskProfile";
        public const string DeleteControllerProfile = "Predictor.DeleteControllerProfile";

        /// <summary>
        /// The speedup factor names narrow step by step: platforms, the factors for one platform,
        /// its threads, then the factors for a platform and thread count together.
        /// </summary>
        public const string GetSpeedupFactorPlatforms = "Predictor.GetSpeedupFactorPlatforms";
        public const string GetSpeedupFactorsForPlatform = "Predictor.GetSpeedupFactorsForPlatform";
        public const string GetSpeedupFactorThreadsForPlatform = "Predictor.GetSpeedupFactorThreadsForPlatform";
        public const string GetSpeedupFactorsForPlatformAndThreads = "Predictor.GetSpeedupFactorsForPlatformAndThreads";

        public const string SolveByPlan = "Predictor.SolveByPlan";

        /// <summary>
        /// Plan validation has one name for the validation itself and one for each kind of item it
        /// lists: systems, virtual machines, controllers, disks and workloads.
        /// </summary>
        public const string ValidatePlan = "Predictor.ValidatePlan";

        public const string ValidatePlanGetSystems = "Predictor.ValidatePlanGetSystems";

        public const string ValidatePlanGetVirtualMachines = "Predictor.ValidatePlanGetVirtualMachines";

        public const string ValidatePlanGetControllers = "Predictor.ValidatePlanGetControllers";

        public const string ValidatePlanGetDisks = "Predictor.ValidatePlanGetDisks";

        public const string ValidatePlanGetWorkloads = "Predictor.ValidatePlanGetWorkloads";

        /// <summary>
        /// Demands and DemandById follow the collection and single-item pattern used above.
        /// </summary>
        public const string GetNotes = "Predictor.GetNotes";
        public const string Demands = "Predictor.Demands";
        public const string DemandById = "Predictor.DemandById";
    }
}
