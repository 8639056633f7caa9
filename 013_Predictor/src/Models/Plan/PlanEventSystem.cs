/*
 * Joins the base system fields to the IPlanEventSystem interface without adding any members.
 */
namespace Predictor.Models.Plan
{
    public class PlanEventSystem : PlanBaseSystem, IPlanEventSystem
    {
    }
}
