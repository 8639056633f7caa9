/*
 * Named IO result of a system result, with an overall busy value and per-step busy values.
 */
using Core.EntityFramework.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Predictor.EntityFramework.Entities.Results.Io;

namespace Predictor.EntityFramework.Entities.Results
{
    public class IoResult : GenericEntity<int>, IStepResult
    {
        public string Name { get; set; }
        public decimal Busy { get; set; }

        public IList<Step> Steps { get; set; } = new List<Step>();
        /// <summary>
        /// Not stored; StepCount instead reflects the steps actually loaded.
        /// </summary>
        [NotMapped] public int TotalSteps { get; set; }
        public int StepCount => Steps.Count;

        public int SystemResultId { get; set; }
    }
}
