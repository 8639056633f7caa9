/*
 * A system reference that also lists its virtual machines; copying from another host reference
 * shares the same VirtualMachines list rather than duplicating it.
 */
using Shared.Models;

namespace Predictor.Models.Events
{
    public class PredictionEventHostSystem : PredictionEventSystem
    {
        public PredictionEventHostSystem()
        {
        }

        public PredictionEventHostSystem(ISystem system)
            : base(system)
        {
            if (system is PredictionEventHostSystem hostSystem)
            {
                VirtualMachines = hostSystem.VirtualMachines;
            }
        }

        public IList<PredictionEventSystem> VirtualMachines { get; set; }
    }
}
