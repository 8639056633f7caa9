/*
 * Reports every error message for one field; the step and event subclasses add where it occurred.
 */
using System.Collections.Generic;

namespace Predictor.Api.ViewModels.Validation
{
    public class InvalidModelErrorViewModel : IInvalidModelErrorViewModel
    {
        public string Field { get; set; }

        public ICollection<string> Errors { get; set; }
    }
}
