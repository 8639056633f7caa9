/*
 * Stored prediction plan keyed by an int id, with descriptive text, created and modified audit
 * records, status, step settings, job ids, systems, baseline systems and events.
 */
using System.Collections.Generic;
using Core.Models;

namespace Predictor.Models.Plan
{
    public class PredictionPlan : IModel<int>
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Audit Created { get; set; }

        public Audit Modified { get; set; }

        public StatusType Status { get; set; }

        public PlanStep Steps { get; set; }

        /// <summary>
        /// Each list starts empty, so a new plan can be filled without null checks.
        /// </summary>
        public IList<int> JobIds { get; set; } = new List<int>();
        public IList<PlanSystem> Systems { get; set; } = new List<PlanSystem>();

        public IList<PlanBaseSystem> BaselineSystems { get; set; } = new List<PlanBaseSystem>();

        public IList<IPlanEvent> Events { get; set; } = new List<IPlanEvent>();
    }
}
