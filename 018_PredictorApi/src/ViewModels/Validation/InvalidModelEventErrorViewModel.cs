/*
 * Error entry for one field at a given step and event.
 */
namespace Predictor.Api.ViewModels.Validation
{
    public class InvalidModelEventErrorViewModel : InvalidModelStepErrorViewModel
    {
        public int? Event { get; set; }
    }
}
