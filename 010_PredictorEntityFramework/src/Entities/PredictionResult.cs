/*
 * Int-keyed result of one prediction with its status, failure step and reason, detail text and
 * notes. It also holds per-system results, an optional total step count and the owning
 * prediction's id.
 */
using System.Collections.Generic;
using Core.EntityFramework.Entities;
using Predictor.Models;
using Predictor.EntityFramework.Entities.Results;

namespace Predictor.EntityFramework.Entities
{
    public class PredictionResult : GenericEntity<int>
    {
        public ICollection<Note> Notes { get; set; }
        public string Status { get; set; }
        public string FailureStep { get; set; }
        public string FailureReason { get; set; }
        public string Detail { get; set; }

        public ICollection<SystemResult> Systems { get; set; }
        public int? TotalSteps { get; set; }

        public int PredictionId { get; set; }
    }
}
