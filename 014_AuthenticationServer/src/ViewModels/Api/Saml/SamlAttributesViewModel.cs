/*
 * Maps profile fields to SAML attribute names, each preset to a default name; CustomAttributes
 * starts null.
 */
using System.Collections.Generic;

namespace AuthenticationServer.ViewModels.Api.Saml
{
    public class SamlAttributesViewModel
    {
        public string EmailAttribute { get; set; } = "email";
        public string FirstNameAttribute { get; set; } = "givenName";
        public string LastNameAttribute { get; set; } = "surname";
        public string DisplayNameAttribute { get; set; } = "displayName";
        public string GroupsAttribute { get; set; } = "groups";
        public Dictionary<string, string> CustomAttributes { get; set; }
    }
}
