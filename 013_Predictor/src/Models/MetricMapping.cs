/*
 * Links one metric to one group under an integer key, and adds a metric type, category, view and
 * path for that pairing.
 */
using System;
using Core.Models;
using Shared.Models.Metrics;

namespace Predictor.Models
{
    public class MetricMapping : IModel<int>
    {
        public Metric Metric { get; set; }

        public Group Group { get; set; }

        public MetricType Type { get; set; }

        public string Category { get; set; }

        public string View { get; set; }

        public string Path { get; set; }

        public int Id { get; set; }
    }
}
