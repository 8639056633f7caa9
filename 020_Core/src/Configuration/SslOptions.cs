/*
 * TLS settings: certificate checks off by default, TLS 1.2 and 1.3 allowed, and no client
 * certificates.
 */
using System.Security.Authentication;

namespace Core.Configuration;

public class SslOptions
{

    public bool VerifyCertificate { get; set; }

    public bool CheckCertificateRevocation { get; set; }

    public SslProtocols Protocols { get; set; } = SslProtocols.Tls12 | SslProtocols.Tls13;

    public IEnumerable<ClientCertificate> Certificates { get; set; } = [];

}
