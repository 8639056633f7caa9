/*
 * Links a plan, by PlanId, to a job id that may be null.
 */
using Core.EntityFramework.Entities;

namespace Predictor.EntityFramework.Entities.Plan
{
    public class PredictionPlanJob : GenericEntity<int>
    {
        public int PlanId { get; set; }
        public int? JobId { get; set; }
    }
}
