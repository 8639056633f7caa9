/*
 * Outcome of a job: a settable status text and a read-only success flag.
 */
namespace Predictor.Models {
    public interface IJobResult {
        string Status { get; set; }

        bool Succeeded { get; }
    }
}
