/*
 * Checks the certificate helpers: SslOptions.LoadCertificates, which reads certificate files
 * relative to the app's content root, and CertificateValidation's default server-certificate
 * callback. Both tests build a throwaway self-signed RSA certificate valid from a day before to a
 * day after now, so no stored certificate is needed.
 */
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Core.Configuration;
using Core.Extensions.Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Foundation.Tests;

public class CertificateTests
{
    [Fact]
    public void CertificatesAreLoadedAsTheOptionsDescribe()
    {
        // A fresh temporary directory serves as the content root, so the relative paths below
        // resolve against it.
        var root = Directory.CreateTempSubdirectory().FullName;
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // The same certificate is written twice: as a password-protected PFX with its key, and as
        // a bare .cer.
        File.WriteAllBytes(Path.Combine(root, "server.pfx"), certificate.Export(X509ContentType.Pfx, "p4ss"));
        File.WriteAllBytes(Path.Combine(root, "ca.cer"), certificate.Export(X509ContentType.Cert));

        using var app = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = root }).Build();
        var options = new SslOptions
        {
            Certificates =
            [
                new ClientCertificate { CertificatePath = "server.pfx", Password = "p4ss" },
                new ClientCertificate { CertificatePath = "ca.cer" },
                new ClientCertificate { CertificatePath = "server.pfx", Password = "wrong" },
                new ClientCertificate { CertificatePath = "missing.pfx" },
                new ClientCertificate { StoreName = "My" },
            ]
        };

        // ToList runs the loading once, so the count and the checks see the same results.
        var loaded = options.LoadCertificates(app.Services).ToList();

        // The wrong password and the missing file are skipped; a store entry has no file.
        Assert.Equal(2, loaded.Count);
        // Both loaded entries are the one test certificate, from the PFX and from the .cer.
        Assert.All(loaded, x => Assert.Equal(certificate.Thumbprint, new X509Certificate2(x).Thumbprint));
    }

    [Fact]
    public void ASelfSignedServerCertificateIsAcceptedButChainErrorsWithNoChainAreNot()
    {
        using var key = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=server", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var validate = new CertificateValidation(NullLogger<CertificateValidation>.Instance).DefaultCertificateValidation;
        using var chain = new X509Chain();
        // NoCheck keeps revocation lookups out of the build, so the chain of a self-signed
        // certificate carries only its own status.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.Build(certificate);

        // Given a built chain, a chain error on a self-signed certificate is accepted.
        Assert.True(validate(this, certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
        // Chain errors with no chain to read are not taken on trust.
        Assert.False(validate(this, certificate, null, SslPolicyErrors.RemoteCertificateChainErrors));
    }
}
