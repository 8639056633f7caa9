/*
 * Prediction result that always reports failure and records a step name and a reason text.
 */
using Newtonsoft.Json;

namespace Predictor.Models
{
    public class PredictionFailureResult : PredictionResult
    {
        #region Overrides of JobResult

        /// <summary>
        /// JsonIgnore keeps this constant flag out of the serialized output.
        /// </summary>
        [JsonIgnore]
        public override bool Succeeded => false;

        #endregion

        /* Properties */
        public string Step { get; set; }

        public string Reason { get; set; }
    }
}
