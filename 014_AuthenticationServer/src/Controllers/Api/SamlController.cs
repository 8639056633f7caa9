/*
 * Serves an admin HTTP API for SAML single sign-on. It reads and saves the identity-provider
 * settings, returns defaults for each provider type, publishes this server's service-provider
 * metadata XML, and probes a remote IdP metadata URL. Settings live in two places: the SAML
 * options store holds the provider record and its attribute mapping, and the configuration service
 * holds the authentication-mode flags and the SAML default access level. A save writes the mode
 * and access first, then the record, and puts the earlier mode and access back if the record
 * cannot be saved. Two helpers convert the stored attribute-to-claim dictionary to and from a
 * structured view model.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using AuthenticationServer.ViewModels.Api.Saml;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Configuration;
using Identity.Configuration;
using Identity.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MideNo.Identity.Configuration;
using MideNo.Identity.Stores;

namespace AuthenticationServer.Controllers.Api;

/// <summary>
/// API controller for managing SAML authentication settings.
/// </summary>
[Authorize(Policy = "EditSamlSettings")]
[Produces("application/hal+json", "application/json")]
[Consumes("application/json")]
[Route("api/saml")]
[ApiController]
public class SamlController : BaseApiController
{
    /// <summary>
    /// Source of the authentication-mode flags and the SAML default access level, which both Get
    /// and Put read and Put writes.
    /// </summary>
    private readonly IConfigurationService _configurationService;
    /// <summary>
    /// Raw configuration, used to bind the fallback certificate sections for metadata and reloaded
    /// after a successful save.
    /// </summary>
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Holds the one SAML options record; Get, Put and GetMetadata all treat a null result as
    /// nothing configured yet.
    /// </summary>
    private readonly ISamlAuthenticationOptionsStore _samlStore;
    /// <summary>
    /// Returned through the Logger override, so the Logger calls in this class write under this
    /// controller's category.
    /// </summary>
    private readonly ILogger<SamlController> _logger;

    /// <summary>
    /// Initializes a new instance of <see cref="SamlController"/>
    /// </summary>
    /// <param name="configurationService">The <see cref="IConfigurationService"/> instance.</param>
    /// <param name="configuration">The <see cref="IConfiguration"/> instance.</param>
    /// <param name="samlStore">The <see cref="ISamlAuthenticationOptionsStore"/> instance.</param>
    /// <param name="loggerFactory">The <see cref="ILoggerFactory"/> instance.</param>
    public SamlController(
        IConfigurationService configurationService,
        IConfiguration configuration,
        ISamlAuthenticationOptionsStore samlStore,
        ILoggerFactory loggerFactory) : base(loggerFactory)
    {
        // Each dependency is checked for null here, so a missing registration fails at
        // construction rather than on the first request.
        _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _samlStore = samlStore ?? throw new ArgumentNullException(nameof(samlStore));
        // The null-conditional call means a null factory produces a null logger and then reaches
        // the throw, instead of raising a NullReferenceException.
        _logger = loggerFactory?.CreateLogger<SamlController>() ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    #region API Methods

    /// <summary>
    /// Gets SAML provider default attribute mappings for a specific provider type.
    /// </summary>
    /// <param name="type">The SAML provider type.</param>
    /// <returns>A dictionary of default attribute names for the specified provider.</returns>
    [HttpGet("provider-defaults")]
    [ProducesResponseType(typeof(Dictionary<string, string>), StatusCodes.Status200OK)]
    public IActionResult GetProviderDefaults([FromQuery] SamlProviderType type)
    {
        Logger.LogDebug("Getting provider defaults for {ProviderType}", type);

        // Comes straight from the static defaults table and does not touch the store, so it works
        // before any SAML record exists.
        var defaults = SamlProviderDefaults.GetDefaultAttributeNames(type);
        return Ok(defaults);
    }

    /// <summary>
    /// Gets information about SAML provider types including descriptions and default attributes.
    /// </summary>
    /// <param name="type">The SAML provider type.</param>
    /// <returns>Information about the specified provider type.</returns>
    [HttpGet("provider-info")]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK)]
    public IActionResult GetProviderInfo([FromQuery] SamlProviderType type)
    {
        Logger.LogDebug("Getting provider info for {ProviderType}", type);

        var description = SamlProviderDefaults.GetProviderDescription(type);
        var defaultAttributes = SamlProviderDefaults.GetDefaultAttributeNames(type);

        // The enum is sent as its name string, while defaultAttributes is the same dictionary that
        // provider-defaults returns.
        return Ok(new
        {
            type = type.ToString(),
            description = description,
            defaultAttributes = defaultAttributes
        });
    }

    /// <summary>
    /// Gets the current SAML configuration
    /// </summary>
    /// <returns>The SAML configuration</returns>
    [HttpGet]
    [ProducesResponseType(typeof(SamlSettingsViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Get()
    {
        Logger.LogDebug("Retrieving SAML configuration");

        try
        {
            // Null until a record has been created; every property read below uses
            // null-conditional access with a fallback for that reason.
            var samlConfig = await _samlStore.GetAsync();
            var authMode = await _configurationService.GetAuthenticationModeAsync();
            var defaultAccess = await _configurationService.GetSamlDefaultAccessAsync();

            // Enabled is taken from the SAML bit in the authentication mode, not from the Enabled
            // field stored on the SAML record.
            Logger.LogDebug("SAML configuration retrieved, Enabled: {Enabled}", authMode.HasFlag(AuthenticationMode.SAML));

            // With no stored record the response still has a complete shape: both signature checks
            // default to true, unsolicited responses and request signing to false, the provider to
            // Custom and the binding to HTTP-Redirect.
            var viewModel = new SamlSettingsViewModel
            {
                Id = samlConfig?.Id,
                Enabled = authMode.HasFlag(AuthenticationMode.SAML),
                EntityId = samlConfig?.EntityId,
                MetadataUrl = samlConfig?.IdpMetadataUrl,
                MetadataXml = samlConfig?.MetadataXml,
                AssertionConsumerServiceUrl = samlConfig?.AssertionConsumerServiceUrl,
                SingleLogoutServiceUrl = samlConfig?.SingleLogoutServiceUrl,
                SigningCertificatePath = samlConfig?.SigningCertificatePath,
                SigningCertificatePassword = null, // Never return passwords
                EncryptionCertificatePath = samlConfig?.EncryptionCertificatePath,
                EncryptionCertificatePassword = null, // Never return passwords
                AllowUnsolicitedAuthnResponse = samlConfig?.AllowUnsolicitedAuthnResponse ?? false,
                WantAssertionsSigned = samlConfig?.WantAssertionsSigned ?? true,
                WantResponseSigned = samlConfig?.WantResponseSigned ?? true,
                SignAuthenticationRequests = samlConfig?.SignAuthenticationRequests ?? false,
                ProviderType = samlConfig?.ProviderType ?? SamlProviderType.Custom,
                AuthnRequestBinding = samlConfig?.AuthnRequestBinding ?? SamlBinding.HttpRedirect,
                AttributeMapping = samlConfig?.AttributeMapping,
                Attributes = ConvertMappingToAttributes(samlConfig?.AttributeMapping),
                DefaultAccess = defaultAccess
            };

            return Ok(viewModel);
        }
        catch (Exception ex)
        {
            // Any exception from the store or the configuration service becomes a 500 response
            // carrying this message.
            return ServerError("Failed to get SAML settings.", ex);
        }
    }

    /// <summary>
    /// Updates SAML configuration settings
    /// </summary>
    /// <param name="viewModel">The <see cref="SamlSettingsInputViewModel"/> containing the new settings</param>
    /// <returns>An HTTP response with the updated SAML settings</returns>
    [HttpPut]
    [ProducesResponseType(typeof(SamlSettingsViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Put([FromBody] SamlSettingsInputViewModel viewModel)
    {
        Logger.LogInformation("Updating SAML configuration");

        try
        {
            // Attribute-level validation runs before the SAML-specific checks, so structurally
            // invalid input never reaches them.
            if (!ModelState.IsValid)
            {
                return BadRequest("Provided options are not valid.", ModelState);
            }

            // Additional validation for SAML configuration
            var validationErrors = ValidateSamlConfiguration(viewModel);
            // All SAML errors are gathered and returned together under the model-level key (an
            // empty string), so the client sees every problem in one response.
            if (validationErrors.Any())
            {
                foreach (var error in validationErrors)
                {
                    ModelState.AddModelError(string.Empty, error);
                }
                return BadRequest("SAML configuration validation failed.", ModelState);
            }

            // Update authentication mode
            var currentMode = await _configurationService.GetAuthenticationModeAsync();
            // Both current values are captured before anything is written, so they can be written
            // back if saving the SAML record fails later.
            var currentDefaultAccess = await _configurationService.GetSamlDefaultAccessAsync();
            AuthenticationMode authMode;

            if (viewModel.Enabled)
            {
                // Bitwise OR adds the SAML flag and keeps every other authentication mode that is
                // already switched on.
                authMode = currentMode | AuthenticationMode.SAML;
            }
            else
            {
                // AND with the complement clears only the SAML bit; if SAML is already off the
                // mode is written back unchanged.
                authMode = currentMode & ~AuthenticationMode.SAML;
            }

            // The mode is persisted before the SAML record. A failure here returns before default
            // access or the record is touched.
            var result = await _configurationService.SaveAuthenticationModeAsync(authMode);
            if (!result.Succeeded)
            {
                return BadRequest($"SAML could not be {(viewModel.Enabled ? "enabled" : "disabled")}.", result.Errors);
            }

            // Reached only after the mode was saved; a failure here returns before the SAML record
            // is read or written.
            result = await _configurationService.SaveSamlDefaultAccessAsync(viewModel.DefaultAccess);
            if (!result.Succeeded)
            {
                return BadRequest($"SAML default access could not be set to {viewModel.DefaultAccess}.", result.Errors);
            }

            Dictionary<string, string> attributeMapping;

            // Handle attributes
            if (viewModel.Attributes != null)
            {
                Logger.LogDebug("Using structured Attributes format");
                // Supplied attributes replace the whole stored mapping; nothing from the existing
                // record's mapping is merged in.
                attributeMapping = ConvertAttributesToMapping(viewModel.Attributes);
            }
            else
            {
                // When no attributes are sent, the mapping is rebuilt from the provider type's
                // defaults, and any existing mapping is overwritten with them.
                Logger.LogDebug("No attributes provided, using defaults for {ProviderType}", viewModel.ProviderType);
                // Set default attributes based on provider type
                var defaultAttributes = SamlProviderDefaults.GetDefaultAttributeNames(viewModel.ProviderType);
                // A provider table that lacks a key falls back to the literal shown, so a missing
                // EmailAttribute entry yields the mapping email to email.
                var defaultsViewModel = new SamlAttributesViewModel
                {
                    EmailAttribute = defaultAttributes.GetValueOrDefault("EmailAttribute", "email"),
                    FirstNameAttribute = defaultAttributes.GetValueOrDefault("FirstNameAttribute", "givenName"),
                    LastNameAttribute = defaultAttributes.GetValueOrDefault("LastNameAttribute", "surname"),
                    DisplayNameAttribute = defaultAttributes.GetValueOrDefault("DisplayNameAttribute", "displayName"),
                    GroupsAttribute = defaultAttributes.GetValueOrDefault("GroupsAttribute", "groups")
                };
                attributeMapping = ConvertAttributesToMapping(defaultsViewModel);
            }

            // The existing record is read so its Id and stored certificate passwords can be
            // carried over into the new one.
            var existingConfig = await _samlStore.GetAsync();
            // The Id is kept when a record exists and a new GUID is made otherwise. A null or
            // empty password in the request keeps the stored password, because Get always returns
            // passwords as null and a client that sends those settings back would otherwise wipe
            // them.
            var samlConfig = new SamlAuthenticationOptions
            {
                Id = existingConfig?.Id ?? Guid.NewGuid().ToString(),
                Enabled = viewModel.Enabled,
                EntityId = viewModel.EntityId,
                IdpMetadataUrl = viewModel.MetadataUrl,
                MetadataXml = viewModel.MetadataXml,
                AssertionConsumerServiceUrl = viewModel.AssertionConsumerServiceUrl,
                SingleLogoutServiceUrl = viewModel.SingleLogoutServiceUrl,
                SigningCertificatePath = viewModel.SigningCertificatePath,
                SigningCertificatePassword = string.IsNullOrEmpty(viewModel.SigningCertificatePassword)
                    ? existingConfig?.SigningCertificatePassword
                    : viewModel.SigningCertificatePassword,
                EncryptionCertificatePath = viewModel.EncryptionCertificatePath,
                EncryptionCertificatePassword = string.IsNullOrEmpty(viewModel.EncryptionCertificatePassword)
                    ? existingConfig?.EncryptionCertificatePassword
                    : viewModel.EncryptionCertificatePassword,
                AllowUnsolicitedAuthnResponse = viewModel.AllowUnsolicitedAuthnResponse,
                WantAssertionsSigned = viewModel.WantAssertionsSigned,
                WantResponseSigned = viewModel.WantResponseSigned,
                SignAuthenticationRequests = viewModel.SignAuthenticationRequests,
                ProviderType = viewModel.ProviderType,
                AuthnRequestBinding = viewModel.AuthnRequestBinding,
                AttributeMapping = attributeMapping
            };

            Core.Result samlResult;
            // Create or update is chosen by whether a record existed when it was read above.
            if (existingConfig == null)
            {
                samlResult = await _samlStore.CreateAsync(samlConfig);
            }
            else
            {
                samlResult = await _samlStore.UpdateAsync(samlConfig);
            }

            // On failure the captured mode and default access are written back, so SAML is not
            // left switched on without its record. The results of those two writes are not
            // inspected, and the response reports the record's errors.
            if (!samlResult.Succeeded)
            {
                await _configurationService.SaveAuthenticationModeAsync(currentMode);
                await _configurationService.SaveSamlDefaultAccessAsync(currentDefaultAccess);
                return BadRequest("SAML configuration could not be saved.", samlResult.Errors);
            }

            // The reload runs only when the injected configuration is a root; any other
            // IConfiguration skips it.
            if (_configuration is IConfigurationRoot configurationRoot)
            {
                configurationRoot.Reload();
            }

            // Return the updated settings
            var updatedViewModel = await _samlStore.GetAsync();
            var returnViewModel = new SamlSettingsViewModel
            {
                Id = updatedViewModel.Id,
                Enabled = viewModel.Enabled,
                EntityId = updatedViewModel.EntityId,
                MetadataUrl = updatedViewModel.IdpMetadataUrl,
                MetadataXml = updatedViewModel.MetadataXml,
                AssertionConsumerServiceUrl = updatedViewModel.AssertionConsumerServiceUrl,
                SingleLogoutServiceUrl = updatedViewModel.SingleLogoutServiceUrl,
                SigningCertificatePath = updatedViewModel.SigningCertificatePath,
                SigningCertificatePassword = null, // Never return passwords
                EncryptionCertificatePath = updatedViewModel.EncryptionCertificatePath,
                EncryptionCertificatePassword = null, // Never return passwords
                AllowUnsolicitedAuthnResponse = updatedViewModel.AllowUnsolicitedAuthnResponse,
                WantAssertionsSigned = updatedViewModel.WantAssertionsSigned,
                WantResponseSigned = updatedViewModel.WantResponseSigned,
                SignAuthenticationRequests = updatedViewModel.SignAuthenticationRequests,
                ProviderType = updatedViewModel.ProviderType,
                AuthnRequestBinding = updatedViewModel.AuthnRequestBinding,
                AttributeMapping = updatedViewModel.AttributeMapping,
                Attributes = ConvertMappingToAttributes(updatedViewModel.AttributeMapping),
                DefaultAccess = viewModel.DefaultAccess
            };

            return Ok(returnViewModel);
        }
        catch (Exception ex)
        {
            return ServerError("Failed to update SAML settings.", ex);
        }
    }

    /// <summary>
    /// Gets the service provider metadata XML for IdP configuration.
    /// Note: This endpoint is publicly accessible to allow IdPs to retrieve metadata
    /// during the trust establishment phase (before the SP can authenticate).
    /// </summary>
    /// <returns>The SP metadata XML document</returns>
    [HttpGet("metadata")]
    [AllowAnonymous]
    [Produces("application/xml")]
    [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetMetadata()
    {
        try
        {
            // Allowed anonymously, so it can be fetched by a party that has no admin credentials.
            var samlConfig = await _samlStore.GetAsync();
            // A missing record or a blank entity ID gives 404, because the descriptor's entityID
            // and the derived endpoint URLs both depend on it.
            if (samlConfig == null || string.IsNullOrEmpty(samlConfig.EntityId))
            {
                return NotFound("SAML is not configured.");
            }

            // Uses the configured ACS URL when it is absolute, otherwise the entity ID's origin
            // with this path; an entity ID whose path is /saml yields the same scheme, host and
            // port with path /admin/saml/acs.
            var assertionConsumerServiceUrl = ResolveServiceProviderEndpointUrl(
                samlConfig.EntityId,
                samlConfig.AssertionConsumerServiceUrl,
                "/admin/saml/acs");
            // Resolved the same way as the ACS URL, with the logout path as the fallback.
            var singleLogoutServiceUrl = ResolveServiceProviderEndpointUrl(
                samlConfig.EntityId,
                samlConfig.SingleLogoutServiceUrl,
                "/admin/saml/logout");
            // May be null when no certificate can be loaded; the using declaration disposes it
            // once the response has been built.
            using var signingCertificate = ResolveSigningCertificate(samlConfig);

            var metadata = new System.Text.StringBuilder();
            // The XML is assembled as text. The entity ID and URLs pass through
            // SecurityElement.Escape so that quotes, ampersands and angle brackets cannot break
            // the attribute values.
            metadata.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            metadata.AppendLine($@"<md:EntityDescriptor xmlns:md=""urn:oasis:names:tc:SAML:2.0:metadata""");
            metadata.AppendLine($@"                     entityID=""{System.Security.SecurityElement.Escape(samlConfig.EntityId)}""");
            // The expiry is recomputed on every request as ten years from now in UTC, written with
            // a literal Z suffix.
            metadata.AppendLine(@"                     validUntil=""" + DateTime.UtcNow.AddYears(10).ToString("yyyy-MM-ddTHH:mm:ssZ") + @""">");
            metadata.AppendLine(@"  <md:SPSSODescriptor protocolSupportEnumeration=""urn:oasis:names:tc:SAML:2.0:protocol""");
            // Lower-casing turns the .NET values True and False into the true and false spelling
            // that XML booleans use.
            metadata.AppendLine($@"                      AuthnRequestsSigned=""{samlConfig.SignAuthenticationRequests.ToString().ToLowerInvariant()}""");
            metadata.AppendLine($@"                      WantAssertionsSigned=""{samlConfig.WantAssertionsSigned.ToString().ToLowerInvariant()}"">");

            // The KeyDescriptor is written only when a certificate was found; otherwise the
            // descriptor advertises no signing key.
            if (signingCertificate != null)
            {
                metadata.AppendLine(@"    <md:KeyDescriptor use=""signing"">");
                metadata.AppendLine(@"      <ds:KeyInfo xmlns:ds=""http://www.w3.org/2000/09/xmldsig#"">");
                metadata.AppendLine(@"        <ds:X509Data>");
                // Exporting as Cert yields only the public DER certificate, which is
                // Base64-encoded into the X509Certificate element.
                metadata.AppendLine($@"          <ds:X509Certificate>{Convert.ToBase64String(signingCertificate.Export(X509ContentType.Cert))}</ds:X509Certificate>");
                metadata.AppendLine(@"        </ds:X509Data>");
                metadata.AppendLine(@"      </ds:KeyInfo>");
                metadata.AppendLine(@"    </md:KeyDescriptor>");
            }

            // Both NameID formats are fixed and are advertised whatever provider type is
            // configured.
            metadata.AppendLine(@"    <md:NameIDFormat>urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress</md:NameIDFormat>");
            metadata.AppendLine(@"    <md:NameIDFormat>urn:oasis:names:tc:SAML:2.0:nameid-format:persistent</md:NameIDFormat>");
            // Logout is advertised with the HTTP-Redirect binding and the ACS with HTTP-POST as
            // index 0, marked as the default endpoint.
            metadata.AppendLine(@"    <md:SingleLogoutService Binding=""urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect""");
            metadata.AppendLine($@"                            Location=""{System.Security.SecurityElement.Escape(singleLogoutServiceUrl)}""/>");
            metadata.AppendLine(@"    <md:AssertionConsumerService Binding=""urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST""");
            metadata.AppendLine($@"                                 Location=""{System.Security.SecurityElement.Escape(assertionConsumerServiceUrl)}""");
            metadata.AppendLine(@"                                 index=""0""");
            metadata.AppendLine(@"                                 isDefault=""true""/>");
            metadata.AppendLine(@"  </md:SPSSODescriptor>");
            metadata.AppendLine(@"</md:EntityDescriptor>");

            return Content(metadata.ToString(), "application/xml");
        }
        catch (Exception ex)
        {
            // This includes the InvalidOperationException raised when the entity ID is not an
            // absolute URI and an endpoint has to be derived from it.
            return ServerError("Failed to generate SP metadata.", ex);
        }
    }

    /// <summary>
    /// Returns the configured URL when it parses as a well-formed absolute URI, and otherwise
    /// builds one from the entity ID's origin plus the given path.
    /// </summary>
    private static string ResolveServiceProviderEndpointUrl(string entityId, string? configuredUrl, string path)
    {
        // A relative, empty or malformed configured value falls through to the derived URL instead
        // of failing.
        if (Uri.TryCreate(configuredUrl, UriKind.Absolute, out var absoluteUri) && absoluteUri.IsWellFormedOriginalString())
        {
            // GetComponents with SafeUnescaped returns a normalised absolute form rather than the
            // raw configured string.
            return absoluteUri.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped);
        }

        // The entity ID is needed only when the configured URL is unusable, so a non-URI entity ID
        // fails here and not before.
        if (!Uri.TryCreate(entityId, UriKind.Absolute, out var entityUri) || !entityUri.IsWellFormedOriginalString())
        {
            throw new InvalidOperationException("SAML EntityId must be a valid absolute URI to generate metadata.");
        }

        // UriBuilder keeps the entity ID's scheme, host and port and replaces its path with the
        // fixed endpoint path.
        var builder = new UriBuilder(entityUri) { Path = path };
        return builder.Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped);
    }

    /// <summary>
    /// Tries the certificate path saved on the SAML record first, then each configuration section
    /// in order, and returns the first certificate that loads. Each load failure is logged as a
    /// warning and the search moves on; null means nothing loaded.
    /// </summary>
    private X509Certificate2? ResolveSigningCertificate(SamlAuthenticationOptions? samlConfig)
    {
        // A blank or whitespace path skips straight to the configuration fallbacks.
        if (!string.IsNullOrWhiteSpace(samlConfig?.SigningCertificatePath))
        {
            try
            {
                // Uses the password stored on the record, which Put keeps from the previous save
                // when the request leaves it empty.
                return Core.Api.Extensions.KestrelServerOptionsExtensions.LoadFromFile(new ClientCertificate
                {
                    CertificatePath = samlConfig.SigningCertificatePath,
                    Password = samlConfig.SigningCertificatePassword,
                });
            }
            catch (Exception ex)
            {
                Logger.LogWarning(
                    ex,
                    "Failed to load SAML signing certificate from {Path} for metadata generation.",
                    samlConfig.SigningCertificatePath);
            }
        }

        // The identity-provider certificate is preferred over the HTTPS endpoint certificate.
        foreach (var sectionPath in new[] { "IdentityProvider:Certificate", "HttpServer:Endpoints:Https:Certificate" })
        {
            // A fresh instance is created for each section, so values bound from the first section
            // cannot carry over into the second.
            var clientCertificate = new ClientCertificate();
            _configuration.GetSection(sectionPath).Bind(clientCertificate);

            // A section that is missing or has no certificate path is skipped without logging.
            if (string.IsNullOrWhiteSpace(clientCertificate.CertificatePath))
            {
                continue;
            }

            try
            {
                return Core.Api.Extensions.KestrelServerOptionsExtensions.LoadFromFile(clientCertificate);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(
                    ex,
                    "Failed to load fallback signing certificate from configuration section {SectionPath} for metadata generation.",
                    sectionPath);
            }
        }

        return null;
    }

    /// <summary>
    /// Validates SAML Identity Provider metadata from a URL without saving configuration.
    /// </summary>
    /// <param name="url">The metadata URL to validate</param>
    /// <returns>Result containing validation status and metadata information</returns>
    [HttpGet("metadata/test")]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> TestMetadataUrl([FromQuery] string url)
    {
        // Fetches the URL and checks its content without saving anything; the stored configuration
        // is not read or changed.
        Logger.LogInformation("Testing IdP metadata URL: {Url}", url);

        // A blank value gives 400 before any network call.
        if (string.IsNullOrWhiteSpace(url))
        {
            return BadRequest("Metadata URL is required.");
        }

        // Only well-formed absolute URIs are fetched.
        if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
        {
            return BadRequest("Metadata URL must be a valid absolute URI.");
        }

        try
        {
            // The client is disposed by the using declaration, which also disposes this handler,
            // because the constructor takes ownership of it.
            var handler = new HttpClientHandler();

            using var httpClient = new HttpClient(handler);
            // A request that runs past 30 seconds surfaces as a TaskCanceledException, caught
            // below and reported as a timeout.
            httpClient.Timeout = TimeSpan.FromSeconds(30);

            Logger.LogDebug("Fetching metadata from: {Url}", url);

            var response = await httpClient.GetAsync(url);

            // A non-success status becomes 400 with both the numeric code and its name, for
            // example 404 (NotFound).
            if (!response.IsSuccessStatusCode)
            {
                Logger.LogWarning("Failed to fetch metadata. Status: {StatusCode}", response.StatusCode);
                return BadRequest($"Failed to fetch metadata. HTTP Status: {(int)response.StatusCode} ({response.StatusCode})");
            }

            var metadataContent = await response.Content.ReadAsStringAsync();

            // Whitespace-only content is rejected before parsing, so the XML error message below
            // is kept for malformed documents.
            if (string.IsNullOrWhiteSpace(metadataContent))
            {
                return BadRequest("Metadata URL returned empty content.");
            }

            // Validate XML
            XDocument xmlDoc;
            // Parsing is wrapped on its own so malformed XML gives a specific 400 instead of
            // falling into the general 500 handler.
            try
            {
                xmlDoc = XDocument.Parse(metadataContent);
            }
            catch (Exception xmlEx)
            {
                Logger.LogWarning(xmlEx, "Invalid XML in metadata response");
                return BadRequest($"Metadata response is not valid XML: {xmlEx.Message}");
            }

            // Check for SAML metadata
            var ns = XNamespace.Get("urn:oasis:names:tc:SAML:2.0:metadata");
            // A root named EntityDescriptor is accepted in any namespace. Otherwise the first
            // EntityDescriptor in the metadata namespace anywhere below the root is used, which
            // covers a document that wraps several entities.
            var entityDescriptor = xmlDoc.Root?.Name.LocalName == "EntityDescriptor"
                ? xmlDoc.Root
                : xmlDoc.Descendants(ns + "EntityDescriptor").FirstOrDefault();

            if (entityDescriptor == null)
            {
                return BadRequest("Metadata XML does not contain a valid SAML EntityDescriptor element.");
            }

            // Extract EntityId
            var entityId = entityDescriptor.Attribute("entityID")?.Value;

            // Check for IDPSSODescriptor (Identity Provider SSO Descriptor)
            var idpDescriptor = entityDescriptor.Descendants(ns + "IDPSSODescriptor").FirstOrDefault();

            if (idpDescriptor == null)
            {
                return BadRequest("Metadata XML does not contain an IDPSSODescriptor element. This may not be an Identity Provider metadata file.");
            }

            // Extract SSO service endpoints
            var ssoServices = idpDescriptor.Descendants(ns + "SingleSignOnService")
                .Select(s => new
                {
                    Binding = s.Attribute("Binding")?.Value,
                    Location = s.Attribute("Location")?.Value
                })
                .ToList();

            Logger.LogInformation("Successfully validated metadata for IdP: {EntityId}", entityId);

            // isIdentityProvider can only be true at this point, because a missing
            // IDPSSODescriptor has already returned 400.
            return Ok(new
            {
                success = true,
                message = "Metadata URL is valid and accessible.",
                data = new
                {
                    entityId = entityId,
                    isIdentityProvider = true,
                    ssoServicesCount = ssoServices.Count,
                    supportedBindings = ssoServices.Select(s => s.Binding).Distinct().ToList()
                }
            });
        }
        catch (HttpRequestException httpEx)
        {
            // Connection failures such as DNS or TLS errors are reported as 400 with the exception
            // message, not as a server error.
            Logger.LogError(httpEx, "HTTP request failed while testing metadata URL");
            return BadRequest($"Failed to connect to metadata URL: {httpEx.Message}");
        }
        catch (TaskCanceledException timeoutEx)
        {
            // Reported as 400 with a fixed message; the exception text is only logged.
            Logger.LogError(timeoutEx, "Request timeout while testing metadata URL");
            return BadRequest("Request timed out while fetching metadata. Please check the URL and try again.");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Unexpected error while testing metadata URL");
            // Anything else, such as an error while reading the content, becomes a 500 response.
            return ServerError("An unexpected error occurred while testing the metadata URL.", ex);
        }
    }

    #endregion  // API Methods

    #region Private Helper Methods

    /// <summary>
    /// Validates SAML configuration for common issues and provides helpful warnings
    /// </summary>
    private List<string> ValidateSamlConfiguration(SamlSettingsInputViewModel viewModel)
    {
        // Every check sits inside the Enabled branch, so a request that disables SAML is saved
        // without any of these checks.
        var errors = new List<string>();

        // Validate EntityId format (should be a valid URI)
        if (viewModel.Enabled)
        {
            if (string.IsNullOrWhiteSpace(viewModel.EntityId))
            {
                errors.Add("Entity ID is required when SAML authentication is enabled.");
            }
            else if (!Uri.IsWellFormedUriString(viewModel.EntityId, UriKind.Absolute))
            {
                // Only well-formedness as an absolute URI is checked; the scheme is not
                // restricted.
                errors.Add("Entity ID must be a valid absolute URI (e.g., https://your-domain.com/saml).");
            }

            // Validate metadata URL or XML
            if (string.IsNullOrWhiteSpace(viewModel.MetadataUrl) && string.IsNullOrWhiteSpace(viewModel.MetadataXml))
            {
                // At least one IdP metadata source is required; when both are given, both are kept
                // and each is checked separately.
                errors.Add("Either Metadata URL or Metadata XML is required for IdP configuration.");
            }

            if (!string.IsNullOrWhiteSpace(viewModel.MetadataUrl) && !Uri.IsWellFormedUriString(viewModel.MetadataUrl, UriKind.Absolute))
            {
                errors.Add("Metadata URL must be a valid absolute URI.");
            }

            // Validate metadata XML format if provided
            if (!string.IsNullOrWhiteSpace(viewModel.MetadataXml))
            {
                try
                {
                    // Only checks that the text parses as XML; it does not look for SAML metadata
                    // elements as TestMetadataUrl does.
                    XDocument.Parse(viewModel.MetadataXml);
                }
                catch (Exception ex)
                {
                    errors.Add($"Metadata XML is not valid XML: {ex.Message}");
                }
            }

            // Validate service URLs if provided
            if (!string.IsNullOrWhiteSpace(viewModel.AssertionConsumerServiceUrl) &&
                !Uri.IsWellFormedUriString(viewModel.AssertionConsumerServiceUrl, UriKind.Absolute))
            {
                errors.Add("Assertion Consumer Service URL must be a valid absolute URI.");
            }

            if (!string.IsNullOrWhiteSpace(viewModel.SingleLogoutServiceUrl) &&
                !Uri.IsWellFormedUriString(viewModel.SingleLogoutServiceUrl, UriKind.Absolute))
            {
                errors.Add("Single Logout Service URL must be a valid absolute URI.");
            }

            // Validate certificate requirements
            if (viewModel.SignAuthenticationRequests &&
                string.IsNullOrWhiteSpace(viewModel.SigningCertificatePath))
            {
                // Because of the else-if, the extension check below is skipped when the required
                // path is missing, so only one message is reported for the signing certificate.
                errors.Add("Signing certificate path is required when authentication request signing is enabled.");
            }
            else if (!string.IsNullOrWhiteSpace(viewModel.SigningCertificatePath) &&
                     !viewModel.SigningCertificatePath.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase) &&
                     !viewModel.SigningCertificatePath.EndsWith(".p12", StringComparison.OrdinalIgnoreCase))
            {
                // The extension is matched case-insensitively, so a path ending in .PFX is
                // accepted; whether the file exists is not checked here.
                errors.Add("Signing certificate must be a .pfx or .p12 file.");
            }

            if (!string.IsNullOrWhiteSpace(viewModel.EncryptionCertificatePath) &&
                !viewModel.EncryptionCertificatePath.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase) &&
                !viewModel.EncryptionCertificatePath.EndsWith(".p12", StringComparison.OrdinalIgnoreCase))
            {
                errors.Add("Encryption certificate must be a .pfx or .p12 file.");
            }

            if (!viewModel.WantAssertionsSigned && !viewModel.WantResponseSigned)
            {
                // Although worded as a warning, this message goes into the same list as the
                // errors, so Put rejects a configuration that turns off both signature checks.
                errors.Add("Warning: Both assertion and response signature validation are disabled. This is a security risk.");
            }
        }

        return errors;
    }

    /// <summary>
    /// Converts structured SamlAttributesViewModel to the internal dictionary format
    /// </summary>
    private Dictionary<string, string> ConvertAttributesToMapping(SamlAttributesViewModel attributes)
    {
        // Keys are IdP attribute names and values are claim names. A repeated attribute name keeps
        // the last claim written: if email and display name both use mail, the result is mail
        // mapped to name.
        var mapping = new Dictionary<string, string>();

        // Map the standard attributes to their claim equivalents
        if (!string.IsNullOrEmpty(attributes.EmailAttribute))
        {
            mapping[attributes.EmailAttribute] = "email";
        }
        if (!string.IsNullOrEmpty(attributes.FirstNameAttribute))
        {
            mapping[attributes.FirstNameAttribute] = "given_name";
        }
        if (!string.IsNullOrEmpty(attributes.LastNameAttribute))
        {
            mapping[attributes.LastNameAttribute] = "family_name";
        }
        if (!string.IsNullOrEmpty(attributes.DisplayNameAttribute))
        {
            mapping[attributes.DisplayNameAttribute] = "name";
        }
        if (!string.IsNullOrEmpty(attributes.GroupsAttribute))
        {
            mapping[attributes.GroupsAttribute] = "groups";
        }

        // Add any custom attributes as-is
        if (attributes.CustomAttributes != null)
        {
            foreach (var customAttr in attributes.CustomAttributes)
            {
                if (!string.IsNullOrEmpty(customAttr.Key) && !string.IsNullOrEmpty(customAttr.Value))
                {
                    // Custom entries are applied after the standard ones, so a custom key equal to
                    // a standard attribute name overwrites its claim; entries with an empty key or
                    // value are dropped.
                    mapping[customAttr.Key] = customAttr.Value;
                }
            }
        }

        // The count can be lower than the number of supplied fields, because empty names are
        // skipped and repeated attribute names collapse into one key.
        Logger.LogDebug("Converted structured attributes to {Count} claim mappings", mapping.Count);

        return mapping;
    }

    /// <summary>
    /// Converts internal dictionary format to structured SamlAttributesViewModel
    /// </summary>
    private SamlAttributesViewModel? ConvertMappingToAttributes(Dictionary<string, string>? attributeMapping)
    {
        // Null or empty mappings give null, so Get returns no Attributes object rather than an
        // empty one.
        if (attributeMapping == null || attributeMapping.Count == 0)
        {
            return null;
        }

        var attributes = new SamlAttributesViewModel();
        var customAttributes = new Dictionary<string, string>();

        foreach (var mapping in attributeMapping)
        {
            var attributeName = mapping.Key;
            var claimValue = mapping.Value;

            // The switch inverts the mapping by claim name. If two IdP attributes map to the same
            // standard claim, the one enumerated last fills the field and the other is left out of
            // the structured view.
            switch (claimValue)
            {
                case "email":
                    attributes.EmailAttribute = attributeName;
                    break;
                case "given_name":
                    attributes.FirstNameAttribute = attributeName;
                    break;
                case "family_name":
                    attributes.LastNameAttribute = attributeName;
                    break;
                case "name":
                    attributes.DisplayNameAttribute = attributeName;
                    break;
                case "groups":
                    attributes.GroupsAttribute = attributeName;
                    break;
                default:
                    // Claims that are not standard are kept as custom entries, so reading back a
                    // saved custom mapping preserves them unless the claim name is one of the five
                    // standard ones.
                    customAttributes[attributeName] = claimValue;
                    break;
            }
        }

        // CustomAttributes stays null rather than empty when every entry matched a standard claim.
        if (customAttributes.Count > 0)
        {
            attributes.CustomAttributes = customAttributes;
        }

        Logger.LogDebug("Converted {Count} claim mappings to structured attributes", attributeMapping.Count);

        return attributes;
    }

    #endregion  // Private Helper Methods

    /// <inheritdoc />
    protected override ILogger Logger => _logger;
}
