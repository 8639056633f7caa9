using Core.EntityFramework.Entities;

namespace MideNo.Identity.EntityFramework.Entities.Saml;

/// <summary>
/// SAML authentication configuration entity for Entity Framework.
/// </summary>
public class SamlAuthenticationOptions : GenericEntity<string>
{
    /// <summary>
    /// Gets or sets the display name for the SAML provider.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the provider type.
    /// </summary>
    public int ProviderType { get; set; }

    /// <summary>
    /// Gets or sets the entity ID of the identity provider.
    /// </summary>
    public string? EntityId { get; set; }

    /// <summary>
    /// Gets or sets the metadata URL for the identity provider.
    /// </summary>
    public string? MetadataUrl { get; set; }

    /// <summary>
    /// Gets or sets the metadata XML for the identity provider.
    /// </summary>
    public string? MetadataXml { get; set; }

    /// <summary>
    /// Gets or sets the assertion consumer service URL.
    /// </summary>
    public string? AssertionConsumerServiceUrl { get; set; }

    /// <summary>
    /// Gets or sets the single logout service URL.
    /// </summary>
    public string? SingleLogoutServiceUrl { get; set; }

    /// <summary>
    /// Gets or sets the authentication request binding.
    /// </summary>
    public int AuthnRequestBinding { get; set; }

    /// <summary>
    /// Gets or sets whether assertions should be signed.
    /// </summary>
    public bool WantAssertionsSigned { get; set; }

    /// <summary>
    /// Gets or sets whether responses should be signed.
    /// </summary>
    public bool WantResponseSigned { get; set; }

    /// <summary>
    /// Gets or sets whether authentication requests should be signed.
    /// </summary>
    public bool SignAuthenticationRequests { get; set; }

    /// <summary>
    /// Gets or sets the name ID format.
    /// </summary>
    public string? NameIdFormat { get; set; }

    /// <summary>
    /// Gets or sets the signing certificate path.
    /// </summary>
    public string? SigningCertificatePath { get; set; }

    /// <summary>
    /// Gets or sets the signing certificate password.
    /// </summary>
    public string? SigningCertificatePassword { get; set; }

    /// <summary>
    /// Gets or sets the encryption certificate path.
    /// </summary>
    public string? EncryptionCertificatePath { get; set; }

    /// <summary>
    /// Gets or sets the encryption certificate password.
    /// </summary>
    public string? EncryptionCertificatePassword { get; set; }

    /// <summary>
    /// Gets or sets the attribute mapping as a serialized string.
    /// </summary>
    public string? AttributeMapping { get; set; }

    /// <summary>
    /// Gets or sets the required attributes as a serialized string.
    /// </summary>
    public string? RequiredAttributesJson { get; set; }

    /// <summary>
    /// Gets or sets whether unsolicited authentication responses are allowed.
    /// </summary>
    public bool AllowUnsolicitedAuthnResponse { get; set; }

    /// <summary>
    /// Gets or sets the requested authentication contexts as a serialized string.
    /// </summary>
    public string? RequestedAuthnContextsJson { get; set; }

    /// <summary>
    /// Gets or sets the clock skew tolerance in seconds.
    /// </summary>
    public int ClockSkewToleranceSeconds { get; set; }

    /// <summary>
    /// Gets or sets whether to display detailed SAML error messages.
    /// </summary>
    public bool DisplaySamlErrors { get; set; }

    /// <summary>
    /// Gets or sets the creation date.
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// Gets or sets the last modified date.
    /// </summary>
    public DateTime? LastModified { get; set; }
}
