/*
 * Edit request for a prediction plan, consumed by EditPredictionPlanConverter. Status goes through
 * a StringEnumConverter, and the two system lists use the JSON names SolverSystems and UiSystems
 * instead of their property names.
 */
using Newtonsoft.Json;
using Predictor.Api.ViewModels.Plan.Events;
using Predictor.Models.Plan;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Serialization;

namespace Predictor.Api.ViewModels.Plan
{
    public class EditPredictionPlanViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public StatusType Status { get; set; }

        public PlanStepViewModel Steps { get; set; }

        [JsonProperty("SolverSystems")]
        public IList<PlanSystemViewModel> Systems { get; set; }

        [JsonProperty("UiSystems")]
        public IList<PlanBaseSystemViewModel> BaselineSystems { get; set; }

        public IList<IPlanEventViewModel> Events { get; set; }

        public string ModifiedBy { get; set; }
    }
}
