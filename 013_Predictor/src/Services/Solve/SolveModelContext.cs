using Predictor.Models.Plan;
using Predictor.Models.Validation;
using System.Collections.Generic;

namespace Predictor.Services.Solve
{
    /// <summary>
    /// Mutable state carried through solving one plan. Systems and PlanSystems start empty rather
    /// than null.
    /// </summary>
    public class SolveModelContext
    {
        /// <summary>
        /// Validation is the default unless the caller sets another type.
        /// </summary>
        public ValidationType ValidationType { get; set; } = ValidationType.Validation;

        public IDictionary<string, SolveModelContextSystem> Systems { get; set; } = new Dictionary<string, SolveModelContextSystem>();

        public IDictionary<string, SolveModelContextPlanSystem> PlanSystems { get; set; } = new Dictionary<string, SolveModelContextPlanSystem>();

        /// <summary>
        ///     The current prediction plan.
        /// </summary>
        public PredictionPlan Plan { get; set; }

        /// <summary>
        ///     The current step within <see cref="Plan"/>.
        /// </summary>
        public int CurrentStep { get; set; }

        /// <summary>
        ///     The current event within the step defined by <see cref="CurrentStep"/>.
        /// </summary>
        public int CurrentEvent { get; set; }
    }
}
