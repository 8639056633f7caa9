/*
 * Holds SAML settings as posted by a client. The entity id is required, while metadata, service
 * URLs, certificate paths and passwords are optional strings.
 */
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using MideNo.Identity.Configuration;

namespace AuthenticationServer.ViewModels.Api.Saml
{
    public class SamlSettingsInputViewModel
    {
        [Required]
        public bool Enabled { get; set; }
        
        [Required(ErrorMessage = "Entity ID is required")]
        public string EntityId { get; set; }
        
        public string MetadataUrl { get; set; }
        public string MetadataXml { get; set; }
        public string AssertionConsumerServiceUrl { get; set; }
        public string SingleLogoutServiceUrl { get; set; }
        public string SigningCertificatePath { get; set; }
        public string SigningCertificatePassword { get; set; }
        public string EncryptionCertificatePath { get; set; }
        public string EncryptionCertificatePassword { get; set; }
        public bool AllowUnsolicitedAuthnResponse { get; set; }
        
        /// <summary>
        /// These two default to true, so a request that omits them keeps signing required, unlike
        /// the read model where both start false.
        /// </summary>
        public bool WantAssertionsSigned { get; set; } = true;
        public bool WantResponseSigned { get; set; } = true;
        
        public bool SignAuthenticationRequests { get; set; }
        public SamlProviderType ProviderType { get; set; }
        public SamlBinding AuthnRequestBinding { get; set; }
        public SamlAttributesViewModel Attributes { get; set; }
        
        /// <summary>
        /// DefaultAccess is restricted through ValidValues, which lists Analyst.
        /// </summary>
        [ValidValues("Analyst")]
        public string DefaultAccess { get; set; }
    }
}
