/*
 * An advice device that also lists the names of its virtual machines.
 */
using System.Collections.Generic;

namespace Predictor.EntityFramework.Entities.Results.Workload
{
    public class VmWareDevice : AdviceDevice
    {
        public ICollection<string> VirtualMachines { get; set; }
    }
}
