/*
 * Reads the certificate files listed in SSL options from the web host's content root and returns
 * those that load. LoadCertificates gets the host environment and an optional logger from the
 * service provider. It skips entries without a path and passes each existing file to
 * LoadCertificate, which returns null on cryptographic failure, so one bad file does not stop the
 * rest.
 */
using System.Security.Cryptography.X509Certificates;

using Core.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace Core.Extensions.Certificates;

public static class X509CertificateExtensions
{
    /// <summary>
    /// Load the certificates from the file system.
    /// </summary>
    public static IEnumerable<X509Certificate> LoadCertificates(this SslOptions options, IServiceProvider provider)
    {
        if (options == null)
            throw new ArgumentNullException(nameof(options));
        if (provider == null)
            throw new ArgumentNullException(nameof(provider));

        var certificates = new List<X509Certificate>();

        // A null or empty list returns an empty list without resolving any service, so the host
        // environment is only required when certificates are configured.
        if (options.Certificates != null && options.Certificates.Any())
        {
            var environment = provider.GetRequiredService<IWebHostEnvironment>();
            // Without a registered logger factory, logger stays null and every log call below is
            // skipped.
            var logger = provider.GetService<ILoggerFactory>()?.CreateLogger("CertificateLoader");

            // Try and load any cert from disk.
            foreach (var x in options.Certificates
                .Where(x => !string.IsNullOrEmpty(x.CertificatePath)))
            {
                // Paths are resolved against the content root, not the process working directory.
                var file = environment.ContentRootFileProvider.GetFileInfo(x.CertificatePath!);

                if (file.Exists)
                {
                    var cert = LoadCertificate(file, logger, x.Password);

                    if (cert != null)
                    {
                        certificates.Add(cert);
                    }
                }
                else
                {
                    logger?.LogDebug($"Certificate '{file.Name}' could not be added.  File not found at path '{file.PhysicalPath}'.");
                }
            }
        }

        return certificates;
    }

    private static X509Certificate? LoadCertificate(IFileInfo file, ILogger? logger, string? password = null)
    {
        // Only CryptographicException is caught; any other exception propagates out of
        // LoadCertificates.
        try
        {
            // An empty password is treated like none, so both null and empty use the path-only
            // constructor.
            var result = string.IsNullOrEmpty(password)
                    ? new X509Certificate(file.PhysicalPath!)
                    : new X509Certificate(file.PhysicalPath!, password);

            if (logger != null)
            {
                logger?.LogDebug($"Certificate '{file.Name}' added.");
            }
            return result;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
            if (logger != null)
            {
                logger?.LogDebug($"Certificate '{file.Name}' could not be added.  " + e.Message);
            }
        }
        return null;
    }
}
