/*
 * Exception for an invalid prediction model. It has a fixed message and keeps the caller's list of
 * validation results as passed, so the list may be null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Validation
{
    public class InvalidModelException : Exception
    {
        public IList<ValidationResult> Results { get; }

        public InvalidModelException(IList<ValidationResult> results)
            : base("Prediction model is invalid.")
        {
            this.Results = results;
        }
    }
}
