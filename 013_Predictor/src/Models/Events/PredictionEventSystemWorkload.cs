/*
 * Pairs a source system reference with the name of one workload.
 */
namespace Predictor.Models.Events
{
    public class PredictionEventSystemWorkload
    {
        public PredictionEventSystem System { get; set; }

        public string Workload { get; set; }
    }
}
