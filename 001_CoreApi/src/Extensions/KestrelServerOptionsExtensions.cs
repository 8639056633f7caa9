/*
 * Reads endpoint definitions from HttpServer:Endpoints into KestrelEndpointOptions and makes
 * Kestrel listen on the resolved addresses and ports. For https endpoints, the certificate is
 * loaded from a certificate store or from a file. When no endpoints are configured,
 * ConfigureEndpoints hands control to a caller-supplied action, and request limits are bound from
 * HttpServer:Limits. Both of these resolve IConfiguration from options.ApplicationServices, so
 * that must already be set when they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Core.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HostFiltering;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Core.Api.Extensions;

/// <summary>
/// One endpoint entry bound from configuration; GetEndpoints keys it by its section name.
/// </summary>
public class KestrelEndpointOptions
{
    public string Host { get; set; }
    public int? Port { get; set; }
    public string Scheme { get; set; }
    /// <summary>
    /// By default any host is allowed.
    /// </summary>
    public HostFilteringOptions HostFiltering { get; set; } = new HostFilteringOptions
    {
        AllowedHosts = new List<string> { "*" }
    };

    public ClientCertificate Certificate { get; set; }
}

public static class KestrelServerOptionsExtensions
{
    /// <summary>
    /// Each child section of HttpServer:Endpoints becomes one entry, keyed by its section name; a
    /// missing section gives an empty dictionary.
    /// </summary>
    public static IDictionary<string, KestrelEndpointOptions> GetEndpoints(this IConfiguration source)
    {
        if (source == null)
            throw new ArgumentNullException("source");

        return source.GetSection("HttpServer:Endpoints")
            .GetChildren()
            .ToDictionary(
                section => section.Key,
                section =>
                {
                    KestrelEndpointOptions endpointOptions = new KestrelEndpointOptions();
                    section.Bind(endpointOptions);

                    return endpointOptions;
                });
    }

    public static bool IsHttps(this KestrelEndpointOptions source)
    {
        if (source == null)
            throw new ArgumentNullException("source");

        // The comparison ignores case, so "HTTPS" also counts as https here.
        return string.Equals("https", source.Scheme, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This overload has no fallback: when no endpoints are configured, the Kestrel options are
    /// left unchanged.
    /// </summary>
    public static void ConfigureEndpoints(this KestrelServerOptions options)
    {
        options.ConfigureEndpoints(serverOptions => { });
    }

    public static void ConfigureEndpoints(this KestrelServerOptions options, Action<KestrelServerOptions> defaultConfigure)
    {
        IConfiguration config = options.ApplicationServices.GetRequiredService<IConfiguration>();
        IWebHostEnvironment environment = options.ApplicationServices.GetRequiredService<IWebHostEnvironment>();

        var endpoints = config.GetEndpoints();
        // With no configured endpoints, the fallback action alone decides the listeners.
        if (!endpoints.Any())
        {
            defaultConfigure(options);
            return;
        }

        foreach (var endpointKvp in endpoints)
        {
            var endpointConfig = endpointKvp.Value;
            // An unset port defaults by scheme: exactly "https" gives 443, and anything else,
            // including a null scheme, gives 80.
            int port = endpointConfig.Port ?? (endpointConfig.Scheme == "https" ? 443 : 80);

            List<IPAddress> addresses = new List<IPAddress>();
            // The values "localhost" and "*" each map to both an IPv6 and an IPv4 address, so one
            // entry yields two listeners on the same port.
            if (endpointConfig.Host == "localhost")
            {
                addresses.Add(IPAddress.IPv6Loopback);
                addresses.Add(IPAddress.Loopback);
            }
            else if (endpointConfig.Host == "*")
            {
                addresses.Add(IPAddress.Any);
                addresses.Add(IPAddress.IPv6Any);
            }
            else
            {
                // A Host that is neither a literal IP nor a special value, such as a DNS name or
                // null, binds to IPv6Any only.
                if (IPAddress.TryParse(endpointConfig.Host, out var ipAddress))
                {
                    addresses.Add(ipAddress);
                }
                else
                {
                    // fallback to all
                    addresses.Add(IPAddress.IPv6Any);
                }
            }

            foreach(var ipAddress in addresses)
            {
                options.Listen(ipAddress, port, listenOptions =>
                {
                    // The certificate is loaded inside the listen callback, so it is loaded once
                    // for each listening address.
                    if (endpointConfig.Scheme == "https")
                    {
                        var x509 = LoadCertificate(endpointConfig, environment);
                        listenOptions.UseHttps(x509);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Store settings take precedence over CertificatePath. The store is searched by a subject name
    /// equal to the endpoint's Host, and the first match is returned.
    /// </summary>
    public static X509Certificate2 LoadCertificate(this KestrelEndpointOptions source, IWebHostEnvironment environment)
    {
        if (source == null)
            throw new ArgumentNullException("source");

        if (source.Certificate != null)
        {
            // first, load from store
            if (!string.IsNullOrEmpty(source.Certificate.StoreName) && !string.IsNullOrEmpty(source.Certificate.StoreLocation))
            {
                // StoreLocation is parsed ignoring case, so "localmachine" is accepted; an unknown
                // name makes Enum.Parse throw.
                using (var store = new X509Store(source.Certificate.StoreName, (StoreLocation)Enum.Parse(typeof(StoreLocation), source.Certificate.StoreLocation, true)))
                {
                    store.Open(OpenFlags.ReadOnly);
                    // Outside Development only certificates that pass validation are returned, so
                    // certificates that fail validation are found only in Development.
                    X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindBySubjectName, source.Host, !environment.IsDevelopment());
                    if (certificates.Count == 0)
                        throw new InvalidOperationException("Certificate not found for " + source.Host + ".");

                    return certificates[0];
                }
            }

            if (!string.IsNullOrEmpty(source.Certificate.CertificatePath))
                return source.Certificate.LoadFromFile();
        }

        // Reached when there is no Certificate section, or when it has neither both store fields
        // nor a path.
        throw new InvalidOperationException("No valid certificate configuration found for the current endpoint.");
    }

    /// <summary>
    /// Opens the file with a password when one is resolved and without one otherwise; a missing
    /// file throws FileNotFoundException.
    /// </summary>
    public static X509Certificate2 LoadFromFile(this ClientCertificate source)
    {
        if (File.Exists(source.CertificatePath))
        {
            string certificatePassword = GetCertificatePassword(source);
            if (!string.IsNullOrEmpty(certificatePassword))
                return new X509Certificate2(source.CertificatePath, certificatePassword);
            return new X509Certificate2(source.CertificatePath);
        }

        throw new FileNotFoundException("No certificate file found at '" + source.CertificatePath + "'.");
    }

    /// <summary>
    /// An inline Password takes precedence over PasswordPath. Trailing newlines are trimmed from
    /// the file, so a password saved with a line ending still matches. Returns null when neither
    /// source yields a value.
    /// </summary>
    private static string GetCertificatePassword(ClientCertificate certificateOptions)
    {
        if (!string.IsNullOrEmpty(certificateOptions.Password))
            return certificateOptions.Password;

        if (!string.IsNullOrEmpty(certificateOptions.PasswordPath))
        {
            if (File.Exists(certificateOptions.PasswordPath))
                return File.ReadAllText(certificateOptions.PasswordPath).TrimEnd('\r', '\n');
        }

        return null;
    }

    /// <summary>
    /// Binds HttpServer:Limits onto the existing Limits object, so any key that is not set keeps
    /// Kestrel's default; a null options returns without doing anything.
    /// </summary>
    public static void ConfigureLimits(this KestrelServerOptions options)
    {
        if (options == null)
            return;

        IConfiguration config = options.ApplicationServices.GetRequiredService<IConfiguration>();

        var section = config.GetSection("HttpServer:Limits");
        if (section == null)
            return;

        section.Bind(options.Limits);
    }
}
