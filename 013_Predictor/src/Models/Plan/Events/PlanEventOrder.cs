/*
 * Pairs a step number with an order value for a plan event.
 */
namespace Predictor.Models.Plan.Events
{
    public class PlanEventOrder
    {
        public int Step { get; set; }

        public int Order { get; set; }
    }
}
