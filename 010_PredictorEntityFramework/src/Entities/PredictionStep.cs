/*
 * One numbered prediction step; its Events list starts empty rather than null.
 */
using System.Collections.Generic;
using Predictor.EntityFramework.Entities.Events;

namespace Predictor.EntityFramework.Entities
{
    public class PredictionStep
    {
        public int Number { get; set; }

        public ICollection<PredictionEvent> Events { get; set; } = new List<PredictionEvent>();
    }
}
