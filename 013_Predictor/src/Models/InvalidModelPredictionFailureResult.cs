/*
 * Prediction failure result that also carries a list of data-annotation validation results.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models
{
    public class InvalidModelPredictionFailureResult : PredictionFailureResult
    {
        public IList<ValidationResult> Results { get; set; }
    }
}
