/*
 * Metric group that also has a string key, declared with new so that it hides the inherited Id.
 */
using Core.Models;
using Shared.Models.Metrics;

namespace Predictor.Models
{
    public class Group : MetricGroup, IModel<string>
    {
        public new string Id { get; set; }
    }
}
