/*
 * Plan event that sets the CPU count, reservation, limit and shares for one virtual machine system
 * on a host.
 */
namespace Predictor.Models.Plan.Events
{
    public class ChangeVirtualMachineSettingsEvent : PlanEvent
    {
        public string Host { get; set; }
        public PlanEventSystem System { get; set; }
        public int CpuCount { get; set; }
        public int CpuReservation { get; set; }
        public int CpuLimit { get; set; }
        public int CpuShares { get; set; }
    }
}
