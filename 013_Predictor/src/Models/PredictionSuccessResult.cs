/*
 * Successful prediction outcome: always reports success, records the total step count and holds a
 * list of per-system results that starts empty.
 */
using System.Collections.Generic;
using Predictor.Models.Results;

namespace Predictor.Models
{
    public class PredictionSuccessResult : PredictionResult
    {
        public int TotalSteps { get; set; }

        #region Overrides of JobResult

        public override bool Succeeded => true;

        #endregion

        public IList<SystemResult> Systems { get; set; } = new List<SystemResult>();
    }
}
