/*
 * Read shape of stored SAML settings, mirroring the input model plus an Id and an AttributeMapping
 * dictionary. It has no validation attributes and no initial values, so the signing flags start
 * false, and Attributes, AttributeMapping and all strings start null until filled.
 */
using System.Collections.Generic;
using MideNo.Identity.Configuration;

namespace AuthenticationServer.ViewModels.Api.Saml
{
    public class SamlSettingsViewModel
    {
        public string Id { get; set; }
        public bool Enabled { get; set; }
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
        public bool WantAssertionsSigned { get; set; }
        public bool WantResponseSigned { get; set; }
        public bool SignAuthenticationRequests { get; set; }
        public SamlProviderType ProviderType { get; set; }
        public SamlBinding AuthnRequestBinding { get; set; }
        /// <summary>
        /// Sits alongside Attributes; nothing in this class ties the two together.
        /// </summary>
        public Dictionary<string, string> AttributeMapping { get; set; }
        public SamlAttributesViewModel Attributes { get; set; }
        public string DefaultAccess { get; set; }
    }
}
