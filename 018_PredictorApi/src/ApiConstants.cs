namespace Predictor.Api
{
    /// <summary>
    /// Route names of the predictor API, in the "Predictor.{Action}" form the other controllers use.
    /// </summary>
    public static class ApiRoutes
    {
        public static class Predictor
        {
            public const string GetSpeedupFactorThreadsForPlatform = "Predictor.GetSpeedupFactorThreadsForPlatform";
            public const string GetSpeedupFactorsForPlatformAndThreads = "Predictor.GetSpeedupFactorsForPlatformAndThreads";
            public const string GetRiskByIdForSystem = "Predictor.GetRiskByIdForSystem";
            public const string GetThroughputByIdForSystem = "Predictor.GetThroughputByIdForSystem";
            public const string ValidatePlan = "Predictor.ValidatePlan";
            public const string ValidatePlanGetSystems = "Predictor.ValidatePlanGetSystems";
            public const string ValidatePlanGetVirtualMachines = "Predictor.ValidatePlanGetVirtualMachines";
            public const string ValidatePlanGetControllers = "Predictor.ValidatePlanGetControllers";
            public const string ValidatePlanGetDisks = "Predictor.ValidatePlanGetDisks";
            public const string ValidatePlanGetWorkloads = "Predictor.ValidatePlanGetWorkloads";
        }
    }

    /// <summary>
    /// Swagger tags of the predictor API.
    /// </summary>
    public static class ApiTags
    {
        public const string Results = "Prediction Results";
        public const string SpeedupFactors = "Speedup Factors";
        public const string Transformation = "Transformation";
    }

    /// <summary>
    /// Media types the predictor API produces and consumes.
    /// </summary>
    public static class MediaTypeNames
    {
        public static class Application
        {
            public const string Json = "application/json";
        }

        public static class Plans
        {
            public const string Json = "application/hal+json";
        }
    }

    /// <summary>
    /// Authorization policies the predictor controllers name; the controllers import them statically.
    /// </summary>
    public static class Policies
    {
        public const string PlansPolicy = "Plans Api Policy";
        public const string ViewPlansPolicy = "ViewPlans";
    }
}
