/*
 * Exposes one shared server-certificate validation callback for TLS client settings.
 */
using System.Net.Security;

namespace Core.Extensions.Certificates
{
    public interface ICertificateValidation
    {
        RemoteCertificateValidationCallback DefaultCertificateValidation { get; }
    }
}
