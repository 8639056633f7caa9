/*
 * Registers a Sustainsys.Saml2 authentication scheme whose options are filled in, when the options
 * delegate runs, from a SAML configuration read from a store. The delegate checks the enabled flag
 * and the required fields. It then calls ConfigureServiceProvider for the SP entity, certificates
 * and module path, and ConfigureIdentityProvider to build the IdP either from a metadata URL or
 * from manual fields. It also wires two notifications: one sets ForceAuthentication from relay
 * data, the other renames claims through the attribute mapping. A missing prerequisite, or an
 * exception in the configuration steps, is logged and leaves the scheme registered but without an
 * IdP, with one correlation id shared by every log line of a run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Serilog;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using Core.Api.Extensions;
using Core.Configuration;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging.Abstractions;
using Sustainsys.Saml2;
using Sustainsys.Saml2.AspNetCore2;
using Sustainsys.Saml2.Configuration;
using Sustainsys.Saml2.Metadata;
using Sustainsys.Saml2.Saml2P;
using Sustainsys.Saml2.WebSso;
using MideNo.Identity.Configuration;
using MideNo.Identity.Stores;

namespace AuthenticationServer.Middleware
{
    /// <summary>
    /// Extension methods for configuring SAML authentication
    /// </summary>
    public static class SamlAuthenticationExtensions
    {
        /// <summary>
        /// Adds SAML authentication to the authentication builder
        /// SAML configuration is loaded dynamically from the database
        /// </summary>
        /// <param name="builder">The authentication builder</param>
        /// <param name="authenticationScheme">The authentication scheme name</param>
        /// <param name="displayName">The display name for the authentication scheme</param>
        /// <returns>The authentication builder</returns>
        public static AuthenticationBuilder AddSamlAuthentication(
            this AuthenticationBuilder builder,
            string authenticationScheme,
            string? displayName)
        {
            // The check runs when the scheme is registered, before AddSaml2 sees the builder; the
            // rest of the body only runs later, when the scheme's options are built.
            if (builder == null) throw new ArgumentNullException(nameof(builder));

            // Add SAML services to the service collection
            return builder.AddSaml2(authenticationScheme, displayName, options =>
            {
                // Use a factory method pattern to configure SAML from database at runtime
                var serviceProvider = builder.Services.BuildServiceProvider();
                // These services are resolved from a provider built inside the delegate, so the
                // values read below are those present at the moment this scheme's options are
                // created.
                var samlOptionsSnapshot = serviceProvider.GetRequiredService<IOptionsSnapshot<SamlAuthenticationOptions>>();
                // The store supplies the actual SAML settings; the options snapshot above is only
                // consulted for the Enabled flag.
                var samlStore = serviceProvider.GetRequiredService<ISamlAuthenticationOptionsStore>();
                var logger = serviceProvider.GetRequiredService<ILogger<Sustainsys.Saml2.AspNetCore2.Saml2Options>>();
                // GetService rather than GetRequiredService, so this may be null;
                // TryGetCertificateOptions then returns null and the fallback signing certificate
                // search finds nothing.
                var certificateOptions = serviceProvider.GetService<IOptionsMonitor<ClientCertificate>>();
                
                // The "N" format gives 32 hex digits without hyphens; one id is made per delegate
                // run and passed to every helper so their log lines can be grouped.
                var correlationId = Guid.NewGuid().ToString("N");
                
                // Scheme name and correlation id are logged first so later warnings from the early
                // returns can be matched to this scheme.
                logger.LogInformation("[{CorrelationId}] Configuring SAML authentication for scheme: {SchemeName}", correlationId, authenticationScheme);
                
                // Log SAML enabled status
                var isEnabled = samlOptionsSnapshot.Value.Enabled;
                // The flag is logged before acting on it, so a disabled scheme is visible in logs.
                logger.LogInformation("[{CorrelationId}] SAML Enabled from configuration: {Enabled}", correlationId, isEnabled);
                
                // When disabled, the options keep library defaults and no IdP is added, so the
                // scheme exists but cannot complete a SAML login.
                if (!isEnabled)
                {
                    logger.LogInformation("[{CorrelationId}] SAML is disabled - scheme registered but not configured", correlationId);
                    // Returning rather than throwing keeps the options build from failing for a
                    // disabled scheme.
                    return;
                }
                
                // Get options from database
                var vitylOptions = samlStore.GetAsync().GetAwaiter().GetResult();
                // A null store result is treated like a disabled scheme: logged as a warning and
                // left unconfigured.
                if (vitylOptions == null)
                {
                    logger.LogWarning("[{CorrelationId}] No SAML configuration found in database - scheme registered but not configured", correlationId);
                    return;
                }

                // Validate required configuration
                if (string.IsNullOrEmpty(vitylOptions.EntityId))
                {
                    // ConfigureServiceProvider would throw for a missing EntityId; checking here
                    // turns that case into a quiet return with a warning instead.
                    logger.LogWarning("[{CorrelationId}] SAML EntityId is not configured - scheme registered but not configured", correlationId);
                    return;
                }

                // Either source satisfies this check, but the manual branch of
                // ConfigureIdentityProvider still needs IdpEntityId when no URL is given, so XML
                // alone ends in an exception there.
                if (string.IsNullOrEmpty(vitylOptions.IdpMetadataUrl) && string.IsNullOrEmpty(vitylOptions.IdpMetadataXml))
                {
                    // Returning here means no SP or IdP settings are applied at all.
                    logger.LogWarning("[{CorrelationId}] SAML IdP metadata (URL or XML) is not configured - scheme registered but not configured", correlationId);
                    return;
                }

                // Configure SAML options from database
                try
                {
                    // Configure Service Provider
                    ConfigureServiceProvider(options, vitylOptions, logger, correlationId, certificateOptions);

                    // Configure Identity Provider
                    ConfigureIdentityProvider(options, vitylOptions, logger, correlationId);

                    // Set SignInScheme
                    options.SignInScheme = vitylOptions.SignInScheme ?? IdentityConstants.ExternalScheme;

                    // Runs for each outgoing authentication request and hands the relay data of
                    // the challenge to ApplyForceAuthentication, which may turn on ForceAuthn.
                    options.Notifications.AuthenticationRequestCreated = (authenticationRequest, _, relayData) =>
                    {
                        // The logger and correlation id captured here belong to the run that built
                        // the options, so later requests log under that same id.
                        ApplyForceAuthentication(authenticationRequest, relayData, logger, correlationId);
                    };

                    // Apply attribute mapping if configured
                    if (vitylOptions.AttributeMapping != null && vitylOptions.AttributeMapping.Count > 0)
                    {
                        // Installed only when a non-empty mapping exists; the handler rewrites
                        // claims on the principal produced by the assertion consumer service
                        // before sign-in.
                        options.Notifications.AcsCommandResultCreated = (commandResult, _) =>
                        {
                            // Only the principal's primary identity is rewritten.
                            var identity = (ClaimsIdentity)commandResult.Principal.Identity;
                            // Matches and replacements are collected first and applied afterwards,
                            // so the identity's claims are not changed while they are being
                            // enumerated.
                            var claimsToMap = new List<Claim>();
                            var newClaims = new List<Claim>();

                            // ToList takes a copy of the claims as they were before any rewriting.
                            foreach (var claim in identity.Claims.ToList())
                            {
                                // Example: with a mapping {"mail": "email"}, a claim ("mail", "x")
                                // is queued for removal and ("email", "x") for addition; claims
                                // whose type is not a key are left untouched.
                                if (vitylOptions.AttributeMapping.TryGetValue(claim.Type, out var mappedType))
                                {
                                    claimsToMap.Add(claim);
                                    // The new claim keeps the value, value type and issuer of the
                                    // original; only the type changes.
                                    newClaims.Add(new Claim(mappedType, claim.Value, claim.ValueType, claim.Issuer));
                                    // Logged at debug level once per mapped claim, with both the
                                    // original and the new claim type.
                                    logger.LogDebug("[{CorrelationId}] Mapped SAML attribute '{Original}' to claim type '{Mapped}'",
                                        correlationId, claim.Type, mappedType);
                                }
                            }

                            // Removal happens before addition, so a mapping whose target type
                            // equals another source type does not remove the claims just added.
                            foreach (var claim in claimsToMap)
                            {
                                // The claims removed are the identity's own instances taken from
                                // its Claims list.
                                identity.RemoveClaim(claim);
                            }
                            // Each replacement is added to the same identity the originals came
                            // from.
                            foreach (var claim in newClaims)
                            {
                                identity.AddClaim(claim);
                            }

                            // The count equals the number of claims matched, one replacement per
                            // match.
                            logger.LogInformation("[{CorrelationId}] Applied attribute mapping: {Count} claims transformed", 
                                correlationId, newClaims.Count);
                        };
                    }

                    // Reached only when SP setup, IdP setup and the notification wiring all
                    // finished without an exception.
                    logger.LogInformation("[{CorrelationId}] Successfully configured SAML authentication", correlationId);
                }
                catch (Exception ex)
                {
                    // Any settings applied to the options before the exception stay in place; the
                    // exception is not rethrown, so building the options still succeeds.
                    logger.LogError(ex, "[{CorrelationId}] Failed to configure SAML: {Error}", correlationId, ex.Message);
                    // The second message states the practical result: the scheme exists but SAML
                    // logins fail until the stored configuration is corrected.
                    logger.LogWarning("[{CorrelationId}] SAML scheme registered but configuration failed - SAML login will not work until fixed", correlationId);
                }
            });
        }

        /// <summary>
        /// Configures the SAML Service Provider (SP) options
        /// </summary>
        private static void ConfigureServiceProvider(
            Sustainsys.Saml2.AspNetCore2.Saml2Options options,
            SamlAuthenticationOptions vitylOptions,
            ILogger<Sustainsys.Saml2.AspNetCore2.Saml2Options> logger,
            string correlationId,
            IOptionsMonitor<ClientCertificate>? certificateOptions)
        {
            // This same SPOptions instance is later passed to each IdentityProvider constructor,
            // so the settings made here are the ones the IdP uses.
            var spOptions = options.SPOptions;

            // Default base path for the library's SAML endpoints; it is replaced below when the
            // stored ModulePath is non-empty.
            spOptions.ModulePath = "/admin/saml";

            // Set SP EntityId
            if (string.IsNullOrEmpty(vitylOptions.EntityId))
            {
                // An exception here propagates to the caller's try block and aborts the rest of
                // the configuration.
                throw new InvalidOperationException("SAML EntityId is required");
            }
            // Sets the SP entity id from the stored EntityId.
            spOptions.EntityId = new EntityId(vitylOptions.EntityId);
            logger.LogDebug("[{CorrelationId}] SP EntityId: {EntityId}", correlationId, vitylOptions.EntityId);

            // Set assertion consumer service URL
            if (!string.IsNullOrEmpty(vitylOptions.AssertionConsumerServiceUrl))
            {
                // The parsed Uri is discarded; the line's effect is that a relative or malformed
                // URL throws UriFormatException, which aborts configuration through the caller's
                // catch.
                _ = new Uri(vitylOptions.AssertionConsumerServiceUrl, UriKind.Absolute);
                logger.LogDebug("[{CorrelationId}] SP ACS URL: {AcsUrl}", correlationId, vitylOptions.AssertionConsumerServiceUrl);
            }

            // Load and add signing certificate if provided
            if (!string.IsNullOrEmpty(vitylOptions.SigningCertificatePath))
            {
                // A failed load is only logged, so configuration continues and
                // EnsureSigningCertificateConfigured may still supply a signing certificate.
                try
                {
                    var signingCert = LoadCertificate(
                        vitylOptions.SigningCertificatePath,
                        vitylOptions.SigningCertificatePassword);
                    
                    // Added with Signing use, which the fallback check below looks for.
                    spOptions.ServiceCertificates.Add(new Sustainsys.Saml2.ServiceCertificate
                    {
                        Use = Sustainsys.Saml2.CertificateUse.Signing,
                        Certificate = signingCert
                    });
                    logger.LogInformation("[{CorrelationId}] Loaded SP signing certificate from {Path}", correlationId, vitylOptions.SigningCertificatePath);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "[{CorrelationId}] Failed to load SP signing certificate: {Error}", correlationId, ex.Message);
                }
            }

            // Runs after the explicit signing certificate attempt, so the fallback is used only
            // when no Signing or Both certificate was loaded.
            EnsureSigningCertificateConfigured(spOptions, certificateOptions, logger, correlationId);

            // Load and add encryption certificate if provided
            if (!string.IsNullOrEmpty(vitylOptions.EncryptionCertificatePath))
            {
                // As with signing, a failed load is logged and configuration continues without an
                // encryption certificate.
                try
                {
                    var encryptionCert = LoadCertificate(
                        vitylOptions.EncryptionCertificatePath,
                        vitylOptions.EncryptionCertificatePassword);
                    
                    // Added with Encryption use only, so it does not count as a signing
                    // certificate.
                    spOptions.ServiceCertificates.Add(new Sustainsys.Saml2.ServiceCertificate
                    {
                        Use = Sustainsys.Saml2.CertificateUse.Encryption,
                        Certificate = encryptionCert
                    });
                    logger.LogInformation("[{CorrelationId}] Loaded SP encryption certificate from {Path}", correlationId, vitylOptions.EncryptionCertificatePath);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "[{CorrelationId}] Failed to load SP encryption certificate: {Error}", correlationId, ex.Message);
                }
            }

            // Set module path
            if (!string.IsNullOrEmpty(vitylOptions.ModulePath))
            {
                // Replaces the default module path set at the start of this method.
                spOptions.ModulePath = vitylOptions.ModulePath;
            }

            // Set want assertions signed
            spOptions.WantAssertionsSigned = vitylOptions.WantAssertionsSigned;
            // The flag is copied as stored, whether true or false.
            logger.LogDebug("[{CorrelationId}] SP WantAssertionsSigned: {Value}", correlationId, vitylOptions.WantAssertionsSigned);
        }

        /// <summary>
        /// Ensures a SAML signing certificate is loaded even when explicit SAML certificate options are missing.
        /// Falls back to the shared client certificate configuration.
        /// </summary>
        private static void EnsureSigningCertificateConfigured(
            Sustainsys.Saml2.Configuration.SPOptions spOptions,
            IOptionsMonitor<ClientCertificate>? certificateOptions,
            ILogger<Sustainsys.Saml2.AspNetCore2.Saml2Options> logger,
            string correlationId)
        {
            // A certificate with Both use also covers signing, so either use ends the method
            // early.
            if (spOptions.ServiceCertificates.Any(x => x.Use == Sustainsys.Saml2.CertificateUse.Signing
                || x.Use == Sustainsys.Saml2.CertificateUse.Both))
            {
                return;
            }

            // Candidates are tried in order, so SigningKeyCredentials wins over HttpServer
            // whenever both load.
            var candidateOptionNames = new[] { "SigningKeyCredentials", "HttpServer" };
            foreach (var candidateOptionName in candidateOptionNames)
            {
                // Absent options, or options that throw when read, come back as null.
                var candidateConfiguration = TryGetCertificateOptions(certificateOptions, candidateOptionName);
                // A candidate with no certificate path is skipped without a log entry.
                if (candidateConfiguration == null || string.IsNullOrWhiteSpace(candidateConfiguration.CertificatePath))
                {
                    continue;
                }

                try
                {
                    // Any exception from loading is caught below and the next candidate is tried.
                    var signingCert = candidateConfiguration.LoadFromFile();
                    // Thumbprints are compared case-insensitively so the same certificate is not
                    // listed twice.
                    var hasSameThumbprint = spOptions.ServiceCertificates.Any(x =>
                        x.Certificate?.Thumbprint != null
                        && string.Equals(x.Certificate.Thumbprint, signingCert.Thumbprint, StringComparison.InvariantCultureIgnoreCase));

                    // When the certificate is already listed, nothing is added, but the candidate
                    // still counts as found and the method returns.
                    if (!hasSameThumbprint)
                    {
                            spOptions.ServiceCertificates.Add(new Sustainsys.Saml2.ServiceCertificate
                        {
                            Use = Sustainsys.Saml2.CertificateUse.Signing,
                            Certificate = signingCert
                        });
                    }

                    // Logs which named option supplied the certificate and its path.
                    logger.LogInformation(
                        "[{CorrelationId}] Using fallback SAML signing certificate from {OptionName}: {CertificatePath}",
                        correlationId,
                        candidateOptionName,
                        candidateConfiguration.CertificatePath);

                    // The first candidate that loads ends the search.
                    return;
                }
                catch (Exception ex)
                {
                    // The failure is logged and the loop moves on to the next candidate name.
                    logger.LogWarning(ex,
                        "[{CorrelationId}] Failed to load fallback SAML signing certificate from {OptionName}: {CertificatePath}",
                        correlationId,
                        candidateOptionName,
                        candidateConfiguration.CertificatePath);
                }
            }

            // Reached only when no candidate yielded a certificate; configuration carries on
            // without one.
            logger.LogWarning(
                "[{CorrelationId}] No SAML signing certificate is configured. SP-initiated SAML single logout may fail until a service certificate is available.",
                correlationId);
        }

        /// <summary>
        /// Attempts to resolve certificate options from the monitor, ignoring missing options.
        /// </summary>
        private static ClientCertificate? TryGetCertificateOptions(
            IOptionsMonitor<ClientCertificate>? certificateOptions,
            string optionName)
        {
            // A null monitor, or a blank name, yields null without touching the options system.
            if (certificateOptions == null || string.IsNullOrWhiteSpace(optionName))
            {
                return null;
            }

            try
            {
                // Reads the named options instance for the given name.
                return certificateOptions.Get(optionName);
            }
            catch
            {
                // Any exception while building the named options is turned into null, so one bad
                // entry does not stop the search.
                return null;
            }
        }

        /// <summary>
        /// Turns on ForceAuthn for an outgoing request when its relay data carries a true
        /// force-authn flag; otherwise the request is left unchanged.
        /// </summary>
        private static void ApplyForceAuthentication(
            Saml2AuthenticationRequest authenticationRequest,
            IDictionary<string, string?>? relayData,
            ILogger<Sustainsys.Saml2.AspNetCore2.Saml2Options> logger,
            string correlationId)
        {
            // Without a request or relay data there is nothing to inspect.
            if (authenticationRequest == null || relayData == null)
            {
                return;
            }

            // bool.TryParse ignores case, so "True" or "true" turn the flag on, while "1", "yes",
            // a null value or a missing key all leave the request as it is.
            if (!relayData.TryGetValue("vityl.saml.force-authn", out var forceAuthnValue)
                || !bool.TryParse(forceAuthnValue, out var forceAuthentication)
                || !forceAuthentication)
            {
                return;
            }

            // Only ever set to true here; when the flag is absent, the request keeps whatever
            // value it already had.
            authenticationRequest.ForceAuthentication = true;
            logger.LogInformation("[{CorrelationId}] Forcing SAML authentication request after logout.", correlationId);
        }

        /// <summary>
        /// Configures the SAML Identity Provider (IdP) options
        /// </summary>
        private static void ConfigureIdentityProvider(
            Sustainsys.Saml2.AspNetCore2.Saml2Options options,
            SamlAuthenticationOptions vitylOptions,
            ILogger<Sustainsys.Saml2.AspNetCore2.Saml2Options> logger,
            string correlationId)
        {
            // Load IdP from metadata URL if provided (preferred method)
            if (!string.IsNullOrEmpty(vitylOptions.IdpMetadataUrl))
            {
                // A failure here is logged and rethrown below, so no IdP is added and the caller's
                // catch ends configuration.
                try
                {
                    // Logs the metadata URL before it is fetched.
                    logger.LogInformation("[{CorrelationId}] Loading IdP from metadata URL: {MetadataUrl}", correlationId, vitylOptions.IdpMetadataUrl);

                    // Use MetadataLoader to discover the IdP Entity ID and metadata
                    var idpMetadata = MetadataLoader.LoadIdp(vitylOptions.IdpMetadataUrl, allowInsecureEndpoints: false);
                    
                    // The IdP entity id comes from the fetched metadata; a stored IdpEntityId is
                    // not used on this branch.
                    var discoveredEntityId = idpMetadata.EntityId.Id;
                    logger.LogInformation("[{CorrelationId}] Discovered IdP Entity ID from metadata: {EntityId}", correlationId, discoveredEntityId);

                    // Create IdP using the discovered Entity ID
                    var idp = new IdentityProvider(new EntityId(discoveredEntityId), options.SPOptions)
                    {
                        MetadataLocation = vitylOptions.IdpMetadataUrl,
                        AllowUnsolicitedAuthnResponse = vitylOptions.AllowUnsolicitedAuthnResponse,
                        LoadMetadata = true // Will load the metadata
                    };

                    // Apply binding type configuration
                    if (Enum.TryParse<Saml2BindingType>(vitylOptions.BindingType, ignoreCase: true, out var bindingType))
                    {
                        // An unparseable or null BindingType leaves the library's default binding;
                        // for example, "httppost" parses, ignoring case, to HttpPost.
                        idp.Binding = bindingType;
                        logger.LogDebug("[{CorrelationId}] IdP Binding: {Binding}", correlationId, bindingType);
                    }

                    // Handle signing requests option
                    if (!vitylOptions.SignAuthenticationRequests)
                    {
                        // Only a false setting is applied; when signing is requested, the IdP
                        // value is left as metadata or the library sets it.
                        idp.WantAuthnRequestsSigned = false;
                        logger.LogDebug("[{CorrelationId}] Authentication request signing disabled per configuration", correlationId);
                    }

                    // Add the IdP to the SAML options
                    options.IdentityProviders.Add(idp);
                    // Logged after the IdP has been added to the options.
                    logger.LogInformation("[{CorrelationId}] Successfully configured IdP with metadata loading", correlationId);
                }
                catch (Exception ex)
                {
                    // The error is logged here with the metadata context before being rethrown.
                    logger.LogError(ex, "[{CorrelationId}] Failed to configure IdP with metadata URL: {Error}", correlationId, ex.Message);
                    // Rethrowing sends the exception to the caller's try block, which logs it
                    // again and leaves the scheme unconfigured.
                    throw;
                }
            }
            else
            {
                // Manual configuration when metadata URL is not provided
                if (string.IsNullOrEmpty(vitylOptions.IdpEntityId))
                {
                    // On this branch the metadata XML is not parsed here, so an entity id must be
                    // stored explicitly.
                    throw new InvalidOperationException("SAML IdpEntityId is required when not using metadata URL");
                }

                // Logs the stored IdP entity id used for manual setup.
                logger.LogInformation("[{CorrelationId}] Configuring IdP manually with entity ID: {IdpEntityId}", correlationId, vitylOptions.IdpEntityId);

                // The IdP is built from the stored entity id and the SP options set up earlier.
                var idp = new IdentityProvider(
                    new EntityId(vitylOptions.IdpEntityId),
                    options.SPOptions)
                {
                    AllowUnsolicitedAuthnResponse = vitylOptions.AllowUnsolicitedAuthnResponse
                };

                // Configure SSO service URL
                if (!string.IsNullOrEmpty(vitylOptions.SingleSignOnServiceUrl))
                {
                    // A relative or malformed URL throws UriFormatException and aborts
                    // configuration through the caller's catch.
                    idp.SingleSignOnServiceUrl = new Uri(vitylOptions.SingleSignOnServiceUrl, UriKind.Absolute);
                    logger.LogDebug("[{CorrelationId}] IdP SSO URL: {SsoUrl}", correlationId, vitylOptions.SingleSignOnServiceUrl);
                }

                // Configure SLO service URL
                if (!string.IsNullOrEmpty(vitylOptions.SingleLogoutServiceUrl))
                {
                    // Parsed the same way as the SSO URL, so a bad value aborts configuration too.
                    idp.SingleLogoutServiceUrl = new Uri(vitylOptions.SingleLogoutServiceUrl, UriKind.Absolute);
                    logger.LogDebug("[{CorrelationId}] IdP SLO URL: {SloUrl}", correlationId, vitylOptions.SingleLogoutServiceUrl);
                }

                // Configure binding type
                if (Enum.TryParse<Saml2BindingType>(vitylOptions.BindingType, ignoreCase: true, out var bindingType))
                {
                    // Same parsing rule as the metadata branch: unparseable values keep the
                    // library default.
                    idp.Binding = bindingType;
                    logger.LogDebug("[{CorrelationId}] IdP Binding: {Binding}", correlationId, bindingType);
                }

                // Load IdP signing certificate if provided
                if (!string.IsNullOrEmpty(vitylOptions.IdpSigningCertificatePath))
                {
                    // A failed IdP certificate load is only logged, and the IdP is still added
                    // without that key.
                    try
                    {
                        var idpSigningCert = LoadCertificate(
                            vitylOptions.IdpSigningCertificatePath,
                            vitylOptions.IdpSigningCertificatePassword);
                        
                        // Registers the file certificate as a key the IdP's responses are verified
                        // against.
                        idp.SigningKeys.AddConfiguredKey(idpSigningCert);
                        logger.LogInformation("[{CorrelationId}] Loaded IdP signing certificate from {Path}", correlationId, vitylOptions.IdpSigningCertificatePath);
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "[{CorrelationId}] Failed to load IdP signing certificate: {Error}", correlationId, ex.Message);
                    }
                }

                if (!string.IsNullOrEmpty(vitylOptions.IdpMetadataXml))
                {
                    // Only the length of the XML is logged here.
                    logger.LogInformation("[{CorrelationId}] IdP metadata XML provided ({Length} characters) for reference", correlationId, vitylOptions.IdpMetadataXml.Length);
                }

                // The IdP is added only after all manual settings have been applied.
                options.IdentityProviders.Add(idp);
                logger.LogInformation("[{CorrelationId}] Successfully configured IdP manually", correlationId);
            }
        }

        /// <summary>
        /// Load a certificate from file system
        /// </summary>
        private static X509Certificate2 LoadCertificate(string path, string? password)
        {
            // Checking first gives a FileNotFoundException that names the path.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"Certificate file not found: {path}");
            }

            // An empty password is treated the same as no password.
            if (!string.IsNullOrEmpty(password))
            {
                return new X509Certificate2(path, password);
            }

            // Used for files without a password.
            return new X509Certificate2(path);
        }
    }
}
