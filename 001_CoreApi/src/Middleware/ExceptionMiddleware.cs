using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Api.ViewModels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Core.Api.Mvc.Json;

namespace Core.Api.Middleware
{
    /// <summary>
    /// Comprehensive exception handling middleware that provides proper error responses,
    /// logging, and handles different types of exceptions appropriately in DEV/PROD modes.
    /// </summary>
    public class ExceptionMiddleware
    {
        private readonly RequestDelegate _next;

        /// <summary>
        /// Initializes a new instance of <see cref="ExceptionMiddleware"/>.
        /// </summary>
        /// <param name="next">The next middleware in the pipeline.</param>
        public ExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// Handles exceptions with proper error responses and logging.
        /// </summary>
        /// <param name="context">HttpContext provided by ASP.NET Core.</param>
        public async Task InvokeAsync(HttpContext context, ILogger<ExceptionMiddleware> logger, IWebHostEnvironment environment)
        {
            logger ??= NullLogger<ExceptionMiddleware>.Instance;
            
            try
            {
                await _next(context);
            }
            catch (Exception exception)
            {
                // Handle aborted requests (client cancellation) gracefully
                if (context.RequestAborted.IsCancellationRequested &&
                    IsAbortedRequestException(exception))
                {
                    logger.LogDebug(new EventId(4), "The request was aborted by the client.");
                    if (!context.Response.HasStarted)
                    {
                        context.Response.StatusCode = StatusCodes.Status409Conflict; // Use 409 instead of 500
                    }
                    return;
                }

                await HandleExceptionAsync(context, exception, logger, environment);
            }
        }

        /// <summary>
        /// Determines if an exception is related to request cancellation/abortion.
        /// </summary>
        private static bool IsAbortedRequestException(Exception exception)
        {
            return exception switch
            {
                OperationCanceledException => true,
                IOException => true,
                AggregateException aggregateEx =>
                    aggregateEx.Flatten().InnerExceptions.Any(IsAbortedRequestException),
                _ => exception.InnerException != null && IsAbortedRequestException(exception.InnerException)
            };
        }

        /// <summary>
        /// Handles exceptions and returns appropriate error response based on exception type and environment.
        /// </summary>
        private static async Task HandleExceptionAsync(HttpContext context, Exception exception, ILogger logger, IWebHostEnvironment environment)
        {
            // Log the exception with context
            logger.LogError(exception, "An unhandled exception occurred: {Message}", exception.Message);

            if (context.Response.HasStarted)
            {
                logger.LogWarning("The response has already started, the exception middleware will not be able to modify the response.");
                return;
            }

            var response = context.Response;
            response.ContentType = "application/json";
            response.StatusCode = GetStatusCode(exception);

            var userFriendlyMessage = GetUserFriendlyMessage(exception, environment);
            
            var errors = new ErrorsViewModel
            {
                Message = userFriendlyMessage,
                Errors = new[]
                {
                    environment.IsDevelopment() 
                        ? new ExceptionViewModel(exception)
                        : new ExceptionViewModel(new Exception(userFriendlyMessage))
                }
            };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new JsonIsEnvironmentContractResolver(environment, true),
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore
            };

            var jsonError = JsonConvert.SerializeObject(errors, jsonSerializerSettings);
            await response.WriteAsync(jsonError);
        }

        /// <summary>
        /// Determines the appropriate HTTP status code based on exception type.
        /// </summary>
        private static int GetStatusCode(Exception exception)
        {
            return exception switch
            {
                Core.Exceptions.NotFoundException => StatusCodes.Status404NotFound,
                System.ComponentModel.DataAnnotations.ValidationException => StatusCodes.Status400BadRequest,
                ArgumentNullException => StatusCodes.Status400BadRequest,
                ArgumentException => StatusCodes.Status400BadRequest,
                InvalidOperationException => StatusCodes.Status400BadRequest,
                UnauthorizedAccessException => StatusCodes.Status401Unauthorized,
                NotImplementedException => StatusCodes.Status501NotImplemented,
                TimeoutException => StatusCodes.Status408RequestTimeout,
                _ => StatusCodes.Status500InternalServerError
            };
        }

        /// <summary>
        /// Generates user-friendly error messages based on exception type and environment.
        /// </summary>
        private static string GetUserFriendlyMessage(Exception exception, IWebHostEnvironment environment)
        {
            if (environment.IsDevelopment())
            {
                return exception.Message; // Return actual exception message in development
            }

            return exception switch
            {
                Core.Exceptions.NotFoundException => "The requested resource was not found.",
                System.ComponentModel.DataAnnotations.ValidationException => "Invalid request parameters provided.",
                ArgumentNullException => "Required information is missing.",
                ArgumentException => "Invalid request parameters provided.",
                InvalidOperationException => "The requested operation cannot be completed at this time.",
                UnauthorizedAccessException => "Access denied. You do not have permission to perform this operation.",
                NotImplementedException => "This feature is not currently available.",
                TimeoutException => "The request timed out. Please try again later.",
                _ => "An error occurred while processing your request. Please try again later."
            };
        }
    }

    /// <summary>
    /// Extension methods for registering the exception handling middleware.
    /// </summary>
    public static class ExceptionMiddlewareExtensions
    {
        /// <summary>
        /// Registers comprehensive exception handling middleware that provides proper error responses
        /// and logging for all types of exceptions in DEV/PROD modes.
        /// </summary>
        /// <param name="builder">Application builder.</param>
        /// <returns>Application builder.</returns>
        public static IApplicationBuilder UseExceptionHandling(this IApplicationBuilder builder)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            return builder.UseMiddleware<ExceptionMiddleware>();
        }

        /// <summary>
        /// Legacy method for backward compatibility - delegates to UseExceptionHandling.
        /// </summary>
        /// <param name="builder">Application builder.</param>
        /// <returns>Application builder.</returns>
        [Obsolete("Use UseExceptionHandling() instead for comprehensive error handling")]
        public static IApplicationBuilder UseAbortedExceptionHandling(this IApplicationBuilder builder)
        {
            return builder.UseExceptionHandling();
        }
    }
}
