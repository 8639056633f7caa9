/*
 * Declares the metric mapping store as a generic store with int keys and no members of its own.
 */
using Core.Stores;
using Predictor.Models;

namespace Predictor.Stores
{
    public interface IMetricMappingStore : IGenericStore<int, MetricMapping>
    {
    }
}
