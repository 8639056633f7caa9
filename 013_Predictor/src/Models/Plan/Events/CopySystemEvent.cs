/*
 * Copies a named system NumberOfCopies times under a name prefix; the copies go in NewSystems,
 * which starts as an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Plan.Events
{
    public class CopySystemEvent : PlanEvent
    {
        /// <summary>
        /// The Required attribute fails a null, empty or whitespace name when annotation validation
        /// runs.
        /// </summary>
        [Required]
        public string System { get; set; }

        public string NamePrefix { get; set; }

        public int NumberOfCopies { get; set; }

        public IList<IPlanEventSystem> NewSystems { get; set; } = new List<IPlanEventSystem>();
    }
}
