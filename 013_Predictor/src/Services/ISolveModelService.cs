/*
 * Declares the construction of prediction model pieces from a plan. It can build a whole model, or
 * build the systems, controllers, disks, workloads or host virtual machines for a given step and
 * event number. The ValidationType parameters default to Validation.
 */
using Shared.Models;
using Predictor.Models;
using Predictor.Models.Plan;
using Predictor.Models.Validation;
using System.Collections.Generic;
using System.Threading.Tasks;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Services.Solve;

namespace Predictor.Services
{
    public interface ISolveModelService
    {
        /// <summary>
        /// This is the only synchronous member. It returns context systems in a dictionary keyed by
        /// string.
        /// </summary>
        IDictionary<string, SolveModelContextSystem> BuildContextSystems(PredictionPlan plan, int step, int @event, 
            ValidationType type = ValidationType.Validation);
        Task<PredictionModel> BuildModelAsync(PredictionPlan plan, ValidationType type = ValidationType.Validation);
        Task<IList<IExtendedSystem>> BuildModelSystemsAsync(PredictionPlan plan, int step, int @event);
        Task<IList<ControllerProfile>> BuildControllersAsync(PredictionPlan plan, string systemId, int step, int @event);
        Task<IList<DiskProfile>> BuildDisksAsync(PredictionPlan plan, string systemId, int step, int @event);
        Task<WorkloadSet> BuildWorkloadsAsync(PredictionPlan plan, string systemId, int step, int @event);
        Task<IList<IExtendedSystem>> BuildModelVirtualMachinesForHostAsync(PredictionPlan plan, int step, int @event, string hostId);
    }
}
