/*
 * Int-keyed prediction row that ties a plan id and an optional job id to its model and result.
 */
using Core.EntityFramework.Entities;

namespace Predictor.EntityFramework.Entities
{
    public class Prediction : GenericEntity<int>
    {
        public int PlanId { get; set; }

        public virtual PredictionModel Model { get; set; }
        public virtual PredictionResult Result { get; set; }

        public int? JobId { get; set; }
    }
}
