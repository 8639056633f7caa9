/*
 * Metric data constraints narrowed further to one named resource.
 */
namespace Shared.Services.Constraints
{
    public class GetResourceDataConstraints : GetMetricDataConstraints
    {
        public string ResourceName { get; set; }

    }
}
