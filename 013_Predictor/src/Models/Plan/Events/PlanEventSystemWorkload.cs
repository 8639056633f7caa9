/*
 * Names a workload together with the system it belongs to.
 */
namespace Predictor.Models.Plan.Events
{
    public class PlanEventSystemWorkload
    {
        public string System { get; set; }

        public string Name { get; set; }
    }
}
