/*
 * Settings for a client certificate, located by store name and location or by file path, with a
 * password or a password path.
 */
using Extensions.Cryptography.Attributes;

namespace Core.Configuration;

public class ClientCertificate
{

    public string? StoreName { get; set; }

    public string? StoreLocation { get; set; }

    public string? CertificatePath { get; set; }

    [Secured("pass.key")]
    public string? Password { get; set; }

    public string? PasswordPath { get; set; }

}
