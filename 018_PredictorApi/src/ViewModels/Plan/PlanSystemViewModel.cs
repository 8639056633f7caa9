/*
 * API shape of a plan system, extending the base system view model with timing, workloads, virtual
 * machine lists, load figures and flags.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanSystemViewModel : PlanBaseSystemViewModel
    {
        public long? StartTime { get; set; }
        public long? EndTime { get; set; }
        public string SelectedWorkloadSet { get; set; }
        public IList<PlanWorkloadViewModel> Workloads { get; set; }
        /// <summary>
        /// Json.NET serializes these members under the shorter names VmList, AssignedVmList and
        /// VmText, while the C# names stay longer.
        /// </summary>
        [JsonProperty("VmList")]
        public IList<PlanBaseSystemViewModel> VirtualSystems { get; set; }
        [JsonProperty("AssignedVmList")]
        public IList<PlanBaseSystemViewModel> AssignedVirtualSystems { get; set; }
        public decimal? Cpu { get; set; }
        public decimal? Io { get; set; }
        public bool HasError { get; set; }
        public bool IsHost { get; set; }
        [JsonProperty("VmText")]
        public string VirtualMachineText { get; set; }
        public bool UserSelectedTime { get; set; }
    }
}
