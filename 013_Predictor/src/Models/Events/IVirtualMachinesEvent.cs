/*
 * Exposes a settable list of virtual machines, typed as event systems.
 */
using System.Collections.Generic;

namespace Predictor.Models.Events
{
    public interface IVirtualMachinesEvent
    {
        IList<PredictionEventSystem> VirtualMachines { get; set; }
    }
}
