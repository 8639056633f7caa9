/*
 * Adds the IPlanEventSystem interface to PlanBaseSystem without adding any members.
 */
namespace Predictor.EntityFramework.Entities.Plan
{
    public class PlanEventSystem : PlanBaseSystem, IPlanEventSystem
    {
    }
}
