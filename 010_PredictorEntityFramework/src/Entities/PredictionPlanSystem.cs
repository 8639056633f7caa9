/*
 * A BaseSystem subtype for prediction plans that adds no members.
 */
using Shared.EntityFramework.Entities;
using Predictor.EntityFramework.Entities.Hardware;

namespace Predictor.EntityFramework.Entities
{
    public class PredictionPlanSystem : BaseSystem
    {
    }
}
