/*
 * Plan event that names a system and the CPU id to apply to it.
 */
namespace Predictor.Models.Plan.Events
{
    public class ChangeCpuEvent : PlanEvent
    {
        public long CpuId { get; set; }

        public string System { get; set; }
    }
}
