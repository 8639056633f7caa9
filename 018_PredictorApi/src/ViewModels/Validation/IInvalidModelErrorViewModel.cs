using System.Collections.Generic;

namespace Predictor.Api.ViewModels.Validation
{
    /// <summary>
    /// Invalid Model Error Variety view model.
    /// </summary>
    public interface IInvalidModelErrorViewModel
    {
        /// <summary>
        /// Name of the invalid field.
        /// </summary>
        string Field { get; set; }
        /// <summary>
        /// Validation errors regarding the field.
        /// </summary>
        ICollection<string> Errors { get; set; }
    }
}
