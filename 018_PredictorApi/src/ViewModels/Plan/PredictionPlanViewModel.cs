/*
 * Full prediction plan sent by the API. It extends the plan overview with an optional job id, the
 * plan steps, separate system lists for the solver and the UI, and the plan events.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Predictor.Api.ViewModels.Plan.Events;
using Predictor.Models;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;

namespace Predictor.Api.ViewModels.Plan
{
    public class PredictionPlanViewModel : PredictionPlanOverviewViewModel
    {
        public int? JobId
        {
            get;
            set;
        }

        public PlanStepViewModel Steps
        {
            get;
            set;
        }

        public IList<PlanSystemViewModel> SolverSystems
        {
            get;
            set;
        }

        public IList<PlanBaseSystemViewModel> UiSystems
        {
            get;
            set;
        }

        /// <summary>
        /// Events are typed by the IPlanEventViewModel interface, so one list can hold any of the
        /// event view model classes.
        /// </summary>
        public IList<IPlanEventViewModel> Events
        {
            get;
            set;
        }
    }
}
