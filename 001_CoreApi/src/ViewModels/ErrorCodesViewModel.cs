/*
 * Defines the shapes of error responses: a message alone, or a message with a field-to-text map, a
 * list of exceptions or per-field model-state errors, plus a wrapper that reads the message and
 * stack trace from an exception.
 */
using System;
using System.Collections.Generic;

namespace Core.Api.ViewModels
{
    public class ErrorCodesViewModel : ErrorViewModel
    {
        public IDictionary<string, string> Errors { get; set; }
    }

    public class ErrorsViewModel : ErrorViewModel
    {
        public IEnumerable<ExceptionViewModel> Errors { get; set; }
    }

    public class ErrorViewModel
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Both properties read the innermost exception each time they are accessed rather than storing
    /// its values.
    /// </summary>
    public class ExceptionViewModel
    {
        private readonly Exception _exception;
        public ExceptionViewModel(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }
            _exception = exception;
        }

        public string Message => _exception.GetBaseException().Message;

        /// <summary>
        /// Carries JsonIsEnvironment with its default Development environment name.
        /// </summary>
        [Mvc.Json.JsonIsEnvironment]
        public string StackTrace => _exception.GetBaseException().StackTrace;
    }

    public class InvalidInputViewModel
    {
        public string Message { get; set; }

        /// <summary>
        /// SerializableError maps each key to its error messages.
        /// </summary>
        public Microsoft.AspNetCore.Mvc.SerializableError Errors { get; set; }
    }

    public class ModelStateErrorsViewModel : ErrorViewModel
    {
        public IEnumerable<ModelStateErrorViewModel> Errors { get; set; }
    }

    public class ModelStateErrorViewModel
    {
        public string Field { get; set; }
        public ICollection<string> Errors { get; set; }
    }
}
