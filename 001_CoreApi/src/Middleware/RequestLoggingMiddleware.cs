using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Builder;
using Extensions.Logging;

namespace Core.Api.Middleware
{
    /// <summary>
    /// Custom request logging middleware that enables proper request/response logging
    /// with configurable options for body content logging and request filtering.
    /// </summary>
    public class RequestLoggingMiddleware
    {
        private readonly RequestDelegate _next;
        private ILogger _logger;

        /// <summary>
        /// Initializes a new instance of <see cref="RequestLoggingMiddleware"/>.
        /// </summary>
        /// <param name="next">The next middleware in the pipeline.</param>
        public RequestLoggingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// Handles the logging for each request.
        /// </summary>
        /// <param name="httpContext">HttpContext provided by ASP.NET Core.</param>
        /// <param name="loggerFactory">ILoggerFactory used to create the logger for this Middleware.</param>
        /// <param name="optionsSnapshot">Options snapshot for HTTPRequestLoggingMiddleware.</param>
        public async Task InvokeAsync(
            HttpContext httpContext, 
            ILoggerFactory loggerFactory,
            IOptionsSnapshot<RequestLoggingOptions> optionsSnapshot
        ) {
            var options = optionsSnapshot.Value;
            _logger = loggerFactory.CreateLogger(options.LoggerName);
            
            var request = httpContext.Request;

            if (options.Include.Any() && !options.Include.Any(x =>
            request.Path.StartsWithSegments(new PathString(x))))
                await _next(httpContext);
            else if (options.Exclude.Any(x =>
            request.Path.StartsWithSegments(new PathString(x))))
                await _next(httpContext);
            else
            {
                var stopWatch = Stopwatch.StartNew();
                var requestTime = DateTimeOffset.UtcNow;
                var responseBodyText = string.Empty;
                var requestBodyText = string.Empty;

                if (options.LogBody)
                {
                    // We need to copy the content of the body of the response into a memory stream, and use it to replenish the body back into the response.
                    var originalBodyStream = httpContext.Response.Body;
                    await using (var responseBody = new MemoryStream())
                    {
                        var response = httpContext.Response;
                        response.Body = responseBody;
                        try
                        {
                            var requestBodyContent = await ReadRequestBody(request);

                            await _next(httpContext);
                            stopWatch.Stop();

                            var responseBodyContent = await ReadResponseBody(response);

                            await responseBody.CopyToAsync(originalBodyStream);
                            responseBodyText = "Request response: ";

                            // Make sure requestBody and responseBody are of bodyLength or less
                            if (requestBodyContent.Length > options.BodyLength)
                                requestBodyText += requestBodyContent.Substring(0, options.BodyLength) + " (...)";
                            else
                                requestBodyText += requestBodyContent;

                            if (responseBodyContent.Length > options.BodyLength)
                                responseBodyText +=
                                    responseBodyContent.Substring(0, options.BodyLength) + " (...)" +
                                    Environment.NewLine;
                            else
                                responseBodyText += responseBodyContent + Environment.NewLine;
                        }
                        finally
                        {
                            // The outer middleware writes, errors included, to the client's stream again.
                            response.Body = originalBodyStream;
                        }
                    }
                }
                else
                {
                    await _next(httpContext);
                    stopWatch.Stop();
                }

                _logger.LogDebug(
                    $"Request started {requestTime}.{Environment.NewLine}" +
                    $"Request: {request.Scheme} {request.Host}{request.Path} {request.QueryString} {requestBodyText}{Environment.NewLine}" +
                    $"Request ended: {DateTimeOffset.UtcNow}{Environment.NewLine}" +
                    $"{responseBodyText}" +
                    $"Request elapsed time: {stopWatch.ElapsedMilliseconds}ms."
                );
            }
        }

        private async Task<string> ReadRequestBody(HttpRequest request)
        {
            request.EnableBuffering();

            if (!(request.ContentLength > 0))
                return string.Empty;

            using (var bodyReader = new StreamReader(request.Body, Encoding.UTF8, false, 1024, true))
            {
                var bodyAsText = await bodyReader.ReadToEndAsync();
                request.Body.Seek(0, SeekOrigin.Begin);

                return bodyAsText;
            }
        }

        private async Task<string> ReadResponseBody(HttpResponse response)
        {
            response.Body.Seek(0, SeekOrigin.Begin);
            using (var bodyReader = new StreamReader(response.Body, Encoding.UTF8, false, 1024, true))
            {
                var bodyAsText = await bodyReader.ReadToEndAsync();
                response.Body.Seek(0, SeekOrigin.Begin);

                return bodyAsText;
            }
        }
    }

    /// <summary>
    /// Extension methods for registering the request logging middleware.
    /// </summary>
    public static class RequestLoggingMiddlewareExtensions
    {
        /// <summary>
        /// Registers custom request logging middleware that provides proper request/response logging
        /// with configurable options for body content and request filtering.
        /// </summary>
        /// <param name="builder">Application builder.</param>
        /// <returns>Application builder.</returns>
        public static IApplicationBuilder UseRequestLogging(this IApplicationBuilder builder)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            return builder.UseMiddleware<RequestLoggingMiddleware>();
        }
    }
}
