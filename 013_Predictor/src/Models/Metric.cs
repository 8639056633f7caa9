/*
 * Plain metric record with a string key, name, type and units, satisfying both the shared metric
 * contract and the keyed model contract.
 */
using System;
using Core.Models;
using Shared.Models.Metrics;

namespace Predictor.Models
{
    public class Metric : IMetric, IModel<string>
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public MetricType Type { get; set; }

        public string Units { get; set; }
    }
}
