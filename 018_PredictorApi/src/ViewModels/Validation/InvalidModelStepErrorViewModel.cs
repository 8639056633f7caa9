/*
 * Adds an optional step number to a field's error entry.
 */
namespace Predictor.Api.ViewModels.Validation
{
    public class InvalidModelStepErrorViewModel : InvalidModelErrorViewModel
    {
        public int? Step { get; set; }
    }
}
