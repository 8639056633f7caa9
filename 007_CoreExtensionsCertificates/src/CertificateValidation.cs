using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;

namespace Core.Extensions.Certificates;

public class CertificateValidation
    : ICertificateValidation
{
    private readonly ILogger<CertificateValidation> _logger;

    public CertificateValidation(ILogger<CertificateValidation> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Implements the validation logic for the Server Certificate that's shareable with other consumers via dependency injection.  Use with NetGrpcChannelOptions.HttpHandler.SslOptions.RemoteCertificateValidationCallback.
    /// Validate the certificate.  If there only is an error with an untrusted root, return the certificate as valid anyway.  This is required when using self-signed certificates.
    /// </summary>
    public RemoteCertificateValidationCallback DefaultCertificateValidation => (sender, certificate, chain, errors) =>
    {
        _logger.LogDebug("Validating certificate..");

        if (errors == SslPolicyErrors.None)
        {
            _logger.LogDebug("No SSL policy errors.");

            return true;
        }
        if ((errors & SslPolicyErrors.RemoteCertificateChainErrors) == 0)
        {
            _logger.LogDebug("SSL policy errors present, but not chain errors: {Errors}", errors);

            return false;
        }

        // Validate the chain.
        if (chain?.ChainStatus != null)
            foreach (var status in chain.ChainStatus)
            {
                // Allow if untrusted root and self-signed certificate.
                if (certificate.Subject == certificate.Issuer &&
                    status.Status == X509ChainStatusFlags.UntrustedRoot)
                {
                    _logger.LogDebug("Self-signed certificate with untrusted root accepted.");

                    continue;
                }
                if (status.Status != X509ChainStatusFlags.NoError)
                {
                    _logger.LogDebug("Certificate error: {Status}", status.Status);

                    // If chain is not valid
                    return false;
                }
            }
        else
            // Chain errors without a chain status to read cannot be judged.
            return false;

        // Certificate is valid or has got untrusted root, but acceptable error.
        _logger.LogDebug("Certificate accepted with only untrusted root error.");

        return true;
    };
}
