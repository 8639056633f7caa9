/*
 * Route names for the metrics API; every value is "Metrics." followed by the constant's name,
 * except Api, which is "Metrics.Api".
 */
namespace Metrics.Api.Constants
{
    public class RouteConstants
    {
        public const string Api = "Metrics.Api";
        public const string GetGroups = "Metrics.GetGroups";
        public const string GetGroupByName = "Metrics.GetGroupByName";
        /// <summary>
        /// This name and the three after it equal the Name values on MetricsController's routes,
        /// and the two resource names equal those on ResourcesController; change both sides
        /// together or they stop matching.
        /// </summary>
        public const string GetMetrics = "Metrics.GetMetrics";
        public const string GetMetricByName = "Metrics.GetMetricByName";
        public const string GetTopNMetricByName = "Metrics.GetTopNMetricByName";
        public const string GetBottomNMetricByName = "Metrics.GetBottomNMetricByName";
        public const string GetMetricResources = "Metrics.GetMetricResources";
        public const string GetMetricResourceByName = "Metrics.GetMetricResourceByName";
        public const string GetSystemDataAvailability = "Metrics.GetSystemDataAvailability";
        public const string GetGroupDataAvailability = "Metrics.GetGroupDataAvailability";
        public const string GetSystemHighResolutionCalendar = "Metrics.GetSystemHighResolutionCalendar";
    }
}
