namespace Predictor.Api
{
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
