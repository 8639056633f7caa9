/*
 * CPU result of one system result, made of numbered steps.
 */
using Core.EntityFramework.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Predictor.EntityFramework.Entities.Results.Cpu;

namespace Predictor.EntityFramework.Entities.Results
{
    public class CpuResult : GenericEntity<int>, IStepResult
    {
        public IList<Step> Steps { get; set; } = new List<Step>();

        /// <summary>
        /// Unmapped and set on its own, so it can differ from StepCount, which counts the steps
        /// held.
        /// </summary>
        [NotMapped] public int TotalSteps { get; set; }
        public int StepCount => Steps.Count;

        public int SystemResultId { get; set; }
    }
}
