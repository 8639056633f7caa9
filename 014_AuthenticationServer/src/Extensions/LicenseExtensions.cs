/*
 * Classifies failed results by the kind of license exception they carry, and throws on a null
 * result.
 */
using BrareRa.Licensing;
using System;
using System.Linq;

namespace AuthenticationServer.Extensions
{
    public static class LicenseExtensions
    {
        public static bool IsInvalidLicenseFailure(this Core.Result source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // A succeeded result is never a license failure. A failed result qualifies when at
            // least one entry in its error collection is an InvalidLicenseException.
            return source.Succeeded == false && source.Errors.OfType<InvalidLicenseException>().Any();
        }

        public static bool IsInvalidLicenseKeyFailure(this Core.Result source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // This is the same test as above, but for InvalidKeyException errors.
            return source.Succeeded == false && source.Errors.OfType<InvalidKeyException>().Any();
        }
    }
}
