/*
 * Maps each SAML provider type to the attribute names it sends for email, first name, last name,
 * display name and groups, and also to a readable description. Any type not listed falls back to
 * generic attribute names and "Custom configuration". Each call to GetDefaultAttributeNames
 * returns a new dictionary, so a caller can change it without touching the shared static table.
 */
using System.Collections.Generic;

namespace MideNo.Identity.Configuration
{
    /// <summary>
    /// The attribute names each identity provider sends by default, and a description of each
    /// provider type.
    /// </summary>
    public static class SamlProviderDefaults
    {
        /// <summary>
        /// The common prefix of the standard claim type URIs for email address, given name and
        /// surname.
        /// </summary>
        private const string ClaimsNamespace = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/";

        /// <summary>
        /// Entra ID, ADFS and Auth0 share these claim type URIs. GetDefaultAttributeNames copies
        /// this table with new(...) instead of returning it.
        /// </summary>
        private static readonly Dictionary<string, string> ClaimTypeAttributes = new()
        {
            ["EmailAttribute"] = ClaimsNamespace + "emailaddress",
            ["FirstNameAttribute"] = ClaimsNamespace + "givenname",
            ["LastNameAttribute"] = ClaimsNamespace + "surname",
            ["DisplayNameAttribute"] = "http://schemas.microsoft.com/identity/claims/displayname",
            ["GroupsAttribute"] = "http://schemas.microsoft.com/ws/2008/06/identity/claims/groups",
        };

        /// <summary>
        /// Gets the attribute names by the user field they fill (EmailAttribute, FirstNameAttribute,
        /// LastNameAttribute, DisplayNameAttribute, GroupsAttribute).
        /// </summary>
        public static Dictionary<string, string> GetDefaultAttributeNames(SamlProviderType type) => type switch
        {
            SamlProviderType.MicrosoftEntraId or SamlProviderType.ADFS or SamlProviderType.Auth0 => new(ClaimTypeAttributes),
            SamlProviderType.Okta => Names("email", "firstName", "lastName", "displayName", "groups"),
            SamlProviderType.OneLogin => Names("User.email", "User.FirstName", "User.LastName", "User.DisplayName", "memberOf"),
            SamlProviderType.PingIdentity => Names("mail", "givenName", "sn", "displayName", "memberOf"),
            SamlProviderType.Shibboleth => Names("urn:oid:0.9.2342.19200300.100.1.3", "urn:oid:2.5.4.42", "urn:oid:2.5.4.4", "urn:oid:2.16.840.1.113730.3.1.241", "urn:oid:1.3.6.1.4.1.5923.1.5.1.1"),
            _ => Names("email", "givenName", "surname", "displayName", "groups"),
        };

        /// <summary>
        /// Gets a description of the provider type.
        /// </summary>
        public static string GetProviderDescription(SamlProviderType type) => type switch
        {
            SamlProviderType.MicrosoftEntraId => "Microsoft Entra ID (formerly Azure Active Directory)",
            SamlProviderType.Okta => "Okta Identity Provider",
            SamlProviderType.ADFS => "Active Directory Federation Services",
            SamlProviderType.OneLogin => "OneLogin Identity Provider",
            SamlProviderType.Auth0 => "Auth0 Identity Provider",
            SamlProviderType.PingIdentity => "Ping Identity (PingFederate)",
            SamlProviderType.Shibboleth => "Shibboleth Identity Provider",
            _ => "Custom configuration",
        };

        /// <summary>
        /// Puts the five names under the same keys that ClaimTypeAttributes uses, so every branch
        /// returns the same key set. The arguments go in this order: email, first name, last name,
        /// display name, groups.
        /// </summary>
        private static Dictionary<string, string> Names(string email, string firstName, string lastName, string displayName, string groups) => new()
        {
            ["EmailAttribute"] = email,
            ["FirstNameAttribute"] = firstName,
            ["LastNameAttribute"] = lastName,
            ["DisplayNameAttribute"] = displayName,
            ["GroupsAttribute"] = groups,
        };
    }
}
