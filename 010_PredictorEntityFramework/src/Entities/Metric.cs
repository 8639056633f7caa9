/*
 * Defines Metric, a string-keyed entity with a name, and MetricMapping, an int-keyed row.
 * MetricMapping links a Group and a Metric by their ids. It also holds a metric type and three
 * required text fields: category, view and path.
 */
using Core.EntityFramework.Entities;
using System.ComponentModel.DataAnnotations;
using Shared.Models.Metrics;

namespace Predictor.EntityFramework.Entities
{
    public class MetricMapping : GenericEntity<int>
    {
        public string GroupId { get; set; }
        public virtual Group Group { get; set; }

        public string MetricId { get; set; }
        public virtual Metric Metric { get; set; }


        public MetricType Type { get; set; }

        [Required]
        public string Category { get; set; }

        [Required] 
        public string View { get; set; }

        [Required]
        public string Path { get; set; }
    }

    public class Metric : GenericEntity<string>
    {
        public string Name { get; set; }
    }
}
