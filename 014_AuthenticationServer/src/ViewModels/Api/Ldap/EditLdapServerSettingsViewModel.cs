/*
 * Holds LDAP connection settings posted to the API, and is the base of the create variant.
 * Attributes require the type, host, base DN and credentials, bound the port and mark UseTls as
 * NotWith UseSsl, while Validate adds one cross-field rule for the search filter.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Identity.Models.Ldap;

namespace AuthenticationServer.ViewModels.Api.Ldap
{
    public class EditLdapServerSettingsViewModel : IValidatableObject
    {
        [Required]
        public LdapServerType Type { get; set; }

        [Required]
        public string Host { get; set; }

        [Core.Attributes.Range(0, int.MaxValue)]
        public int Port { get; set; }

        [NotWith(nameof(UseSsl))]
        public bool UseTls { get; set; }
        public bool UseSsl { get; set; }
        public bool FollowReferrals { get; set; }
        public string SearchFilter { get; set; }

        [Required]
        public string BaseDn { get; set; }

        [Required]
        public LdapServerBindCredentialsViewModel Credentials { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // A null or empty filter passes; a filter that is set must contain the {0}
            // placeholder, so (uid={0}) passes and (uid=admin) fails.
            if (!string.IsNullOrEmpty(SearchFilter) && !SearchFilter.Contains("{0}"))
            {
                yield return new ValidationResult("Search filter when specified must include '{0}'.", new[] { nameof(SearchFilter) });
            }
        }
    }
}
