/*
 * Raised for cookie encryption failures; the wrapping form reuses the inner exception's message
 * and keeps it as InnerException.
 */
using System;

namespace OAuthAgent.Services.Encryption
{
    public class CookieEncryptionException : Exception
    {
        public CookieEncryptionException(string message) : base(message)
        {
        }

        public CookieEncryptionException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
