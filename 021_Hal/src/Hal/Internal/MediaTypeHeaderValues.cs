/*
 * Media types parsed once and made read-only: the HAL type that the formatter advertises, and the
 * wildcard that the MVC setup removes.
 */
using Microsoft.Net.Http.Headers;

namespace Hal.Internal
{
    internal class MediaTypeHeaderValues
    {
        public static readonly MediaTypeHeaderValue HalJson = MediaTypeHeaderValue.Parse(Json.HalJsonMediaTypeFormatter.HalJsonApplicationType).CopyAsReadOnly();
        public static readonly MediaTypeHeaderValue ApplicationAnyJsonSyntax = MediaTypeHeaderValue.Parse("application/*+json").CopyAsReadOnly();
    }
}
