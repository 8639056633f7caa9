/*
 * Gives API controllers a shared set of error responses. Each helper logs its message at debug
 * level through the Logger that a subclass supplies, then wraps the message and any details in an
 * error view model inside a 404, 400, 409 or 500 result. The NotFound and BadRequest overloads
 * take a string message first, so calls that pass a string resolve to them instead of to the base
 * object overloads. Exceptions become ExceptionViewModel entries and model state becomes a
 * SerializableError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Api.ViewModels;
using Core.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;

namespace Core.Api.Controllers
{
    public abstract class BaseApiController: Controller
    {
        protected readonly ILoggerFactory LoggerFactory;
        /// <summary>
        /// Each subclass supplies its own logger, and every helper logs through it before building
        /// its result.
        /// </summary>
        protected abstract ILogger Logger { get; }

        protected BaseApiController(ILoggerFactory loggerFactory)
        {
            // Rejects a null factory at construction instead of leaving LoggerFactory null for
            // subclasses.
            if (loggerFactory == null)
                throw new ArgumentNullException(nameof(loggerFactory));

            LoggerFactory = loggerFactory;
        }

        protected new IActionResult NotFound(string message)
        {
            Logger.LogDebug(message);
            return base.NotFound(new ErrorViewModel { Message = message });
        }

        protected new IActionResult NotFound(string message, IEnumerable<Exception> errors)
        {
            Logger.LogDebug(message, errors);
            // Select is lazy, so the ExceptionViewModel entries are built when the result is
            // serialized, and errors must still be enumerable at that point.
            return base.NotFound(new ErrorsViewModel { Message = message, Errors = errors.Select(x => new ExceptionViewModel(x)) });
        }

        protected new IActionResult BadRequest(string message)
        {
            Logger.LogDebug(message);
            return base.BadRequest(new ErrorViewModel { Message = message });
        }

        protected new IActionResult BadRequest(string message, Exception exception)
        {
            Logger.LogDebug(message, exception);
            // A single exception is wrapped in a one-element array so the ErrorsViewModel has the
            // same shape as in the list overloads.
            return base.BadRequest(new ErrorsViewModel { Message = message, Errors = new[] { new ExceptionViewModel(exception) }});
        }

        protected new IActionResult BadRequest(string message, ModelStateDictionary modelState)
        {
            Logger.LogDebug(message, modelState);
            // SerializableError copies the model state errors into a dictionary from each key to
            // its messages when it is created here.
            return base.BadRequest(new InvalidInputViewModel { Message = message, Errors = new SerializableError(modelState) });
        }

        protected new IActionResult BadRequest(string message, IEnumerable<Exception> errors)
        {
            Logger.LogDebug(message, errors);
            return base.BadRequest(new ErrorsViewModel { Message = message, Errors = errors.Select(x => new ExceptionViewModel(x)) });
        }

        protected new IActionResult BadRequest( string message, IDictionary<string, string> errors)
        {
            Logger.LogDebug(message, errors);
            // The caller's dictionary is sent as it is, with no conversion of its entries.
            return base.BadRequest(new ErrorCodesViewModel { Message = message, Errors = errors});
        }

        protected new IActionResult BadRequest(string message, IEnumerable<ModelStateErrorViewModel> errors)
        {
            Logger.LogDebug(message, errors);
            return base.BadRequest(new ModelStateErrorsViewModel { Message = message, Errors = errors });
        }

        protected IActionResult AlreadyExists(string message)
        {
            Logger.LogDebug(message);
            // AlreadyExists answers with 409 Conflict and carries the same view models the other
            // helpers use.
            return new ConflictObjectResult(new ErrorViewModel { Message = message });
        }

        protected IActionResult AlreadyExists(string message, Exception error)
        {
            Logger.LogDebug(message, error);
            return new ConflictObjectResult(new ErrorsViewModel { Message = message, Errors = new[] { new ExceptionViewModel(error) }});
        }

        protected IActionResult AlreadyExists(string message, IEnumerable<Exception> errors)
        {
            Logger.LogDebug(message, errors);
            return new ConflictObjectResult(new ErrorsViewModel { Message = message, Errors = errors.Select(x => new ExceptionViewModel(x)) });
        }

        protected IActionResult ServerError(string message)
        {
            Logger.LogDebug(message);
            // ServerError sets status 500 on a plain ObjectResult, so content negotiation still
            // formats the view model.
            return new ObjectResult(new ErrorViewModel { Message = message}) { StatusCode = 500 };
        }

        protected IActionResult ServerError(string message, Exception exception)
        {
            Logger.LogDebug(message, exception);
            return new ObjectResult(new ErrorsViewModel { Message = message, Errors = new[] { new ExceptionViewModel(exception) }}) { StatusCode = 500 };
        }

        protected IActionResult ServerError(string message, IEnumerable<Exception> errors)
        {
            Logger.LogDebug(message, errors);
            return new ObjectResult(new ErrorsViewModel { Message = message, Errors = errors.Select(x => new ExceptionViewModel(x)) }) { StatusCode = 500 };
        }
    }
}
