/*
 * Writes exceptions to JSON as a small object that holds the innermost exception's message, and
 * adds its stack trace only when the host runs in the Development environment. The converter is
 * write-only: CanRead is false, so the serializer does not call ReadJson.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Core.Api.Mvc.Json
{
    public class ExceptionConverter : Newtonsoft.Json.JsonConverter
    {
        private readonly IWebHostEnvironment _environment;
        public ExceptionConverter(IWebHostEnvironment environment)
        {
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value that is not an exception is written as its plain JSON token.
            if (!(value is Exception exception))
            {
                JToken.FromObject(value).WriteTo(writer);
            }
            else if (_environment.IsDevelopment())
            {
                // GetBaseException follows InnerException to the innermost cause, so the message
                // of a wrapping exception is replaced by that of the root one.
                serializer.Serialize(writer, new { Message = exception.GetBaseException().Message, exception.GetBaseException().StackTrace });
            }
            else
            {
                serializer.Serialize(writer, new { Message = exception.GetBaseException().Message });
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Matches Exception and every subclass of it.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(Exception).IsAssignableFrom(objectType);
        }
    }
}
