/*
 * Exception for absent keys whose message always starts with "Encryption key missing: ", followed
 * by the given text or a default hint to check configuration and the key file.
 */
using System;

namespace Extensions.Cryptography
{
    public class MissingKeyException : Exception
    {
        public MissingKeyException() : this("Verify configuration and key file exists.")
        {
        }

        public MissingKeyException(string message) : base($"Encryption key missing: {message}")
        {
        }
    }
}
