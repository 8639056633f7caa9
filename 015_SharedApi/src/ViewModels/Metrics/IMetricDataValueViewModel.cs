namespace Shared.Api.ViewModels.Metrics
{
    /// <summary>
    /// One entry of a metric's data: a sample, a resource's samples or a table row.
    /// </summary>
    public interface IMetricDataValueViewModel
    {
    }
}
