/*
 * Compares (group name, metric name, metric type) keys. Both names are matched by ordinal
 * comparison ignoring case, and the type must match exactly. The hash agrees with this, so keys
 * differing only in letter case land in the same dictionary slot.
 */
namespace Predictor.Services
{
    using Shared.Models.Metrics;
    using System;
    using System.Collections.Generic;

    [Obsolete("Metric mapping routes should no longer use a composite key.  Implementation will be removed in next version.")]
    public class MetricMappingKeyComparer :
        IEqualityComparer<Tuple<string, string, MetricType>>
    {
        /// <inheritdoc />
        public bool Equals(Tuple<string, string, MetricType>? x, Tuple<string, string, MetricType>? y)
        {
            // Two null keys are equal. A non-null x against a null y is unequal, because the type
            // comparison against null fails.
            if (x is null) return y is null;

            return 
                StringComparer.OrdinalIgnoreCase.Equals(x.Item1, y?.Item1) &&
                StringComparer.OrdinalIgnoreCase.Equals(x.Item2, y?.Item2) &&
                x.Item3.Equals(y?.Item3);
        }

        /// <inheritdoc />
        public int GetHashCode(Tuple<string, string, MetricType> obj)
        {
            var hashGroupName = obj?.Item1 is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Item1);
            var hashMetricName = obj?.Item2 is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Item2);

            // XORs the three hashes, with null names counting as 0. Swapping the group and metric
            // names gives the same hash, but Equals still tells those keys apart.
            return hashGroupName ^ hashMetricName ^ (obj?.Item3.GetHashCode() ?? 0);
        }
    }
}
