/*
 * MVC input formatter that hands an action the whole request body as one string when the request
 * is plain text or has no content type. CanRead decides whether MVC picks this formatter.
 * ReadRequestBodyAsync repeats the same content-type test before reading the body through a reader
 * that subclasses can replace.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;
using System;
using System.IO;
using System.Threading.Tasks;

namespace AuthenticationServer.Formatters
{
    public class RawRequestBodyFormatter : InputFormatter
    {
        public RawRequestBodyFormatter()
        {
            this.SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/plain"));
        }

        public async override Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
        {
            var request = context.HttpContext.Request;
            var contentType = context.HttpContext.Request.ContentType;

            // The comparison is exact, so a value such as "text/plain; charset=utf-8" takes the
            // failure branch.
            if (string.IsNullOrEmpty(contentType)
                || contentType == "text/plain")
            {
                // Disposing the StreamReader also disposes the request body stream it wraps.
                using (var reader = InvokeCreateStreamReader(request.Body))
                {
                    var content = await reader.ReadToEndAsync();

                    return await InputFormatterResult.SuccessAsync(content);
                }
            }
            else
            {
                return await InputFormatterResult.FailureAsync();
            }
        }

        public override bool CanRead(InputFormatterContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            var contentType = context.HttpContext.Request.ContentType;
            // The test is the same exact match used when reading, so a content type with
            // parameters makes MVC try other formatters.
            if (string.IsNullOrEmpty(contentType) || contentType == "text/plain")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The default StreamReader detects the encoding from a byte order mark and otherwise reads
        /// UTF-8; override this method to choose another encoding.
        /// </summary>
        protected virtual StreamReader InvokeCreateStreamReader(Stream stream) => new StreamReader(stream);
    }
}
