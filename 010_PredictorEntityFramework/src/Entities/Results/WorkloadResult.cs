/*
 * Named workload result of a system result, with optional advice and its steps.
 */
using Core.EntityFramework.Entities;
using Predictor.EntityFramework.Entities.Results.Workload;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Predictor.EntityFramework.Entities.Results
{
    public class WorkloadResult : GenericEntity<int>, IStepResult
    {
        public string Name { get; set; }

        /// <summary>
        /// Not stored; kept apart from StepCount, which counts the steps held.
        /// </summary>
        [NotMapped] public int TotalSteps { get; set; }
        public int StepCount => Steps.Count;

        public virtual Advice Advice { get; set; }
        public ICollection<Step> Steps { get; set; } = new List<Step>();

        public int SystemResultId { get; set; }
    }
}
