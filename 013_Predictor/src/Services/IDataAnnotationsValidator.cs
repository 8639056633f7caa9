/*
 * Validates an object against its data annotations, optionally with context items, and returns the
 * results as a list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Services
{
    public interface IDataAnnotationsValidator
    {
        IList<ValidationResult> Validate(object instance, IDictionary<object, object> items = null);
    }
}
