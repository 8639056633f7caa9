/*
 * Applies Unicode normalization form C, then invariant-culture upper case; a null key stays null.
 */
using System;

namespace Shared.EntityFramework.Services
{
    public class UpperInvariantNormalizer : ILookupNormalizer
    {
        public string Normalize(string key)
        {
            return key?.Normalize().ToUpperInvariant();
        }
    }
}
