/*
 * Stored prediction record that pairs the submitted model with its result and an optional job id.
 */
using Core.Models;

namespace Predictor.Models
{
    public class Prediction : IModel<int>
    {
        public int Id { get; set; }

        public int? JobId { get; set; }

        public PredictionModel Model { get; set; }

        public PredictionResult Result { get; set; }
    }
}
