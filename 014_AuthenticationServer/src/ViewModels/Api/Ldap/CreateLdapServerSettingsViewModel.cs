/*
 * Extends the LDAP edit settings with a display name that must be non-empty.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationServer.ViewModels.Api.Ldap
{
    public class CreateLdapServerSettingsViewModel : EditLdapServerSettingsViewModel
    {
        [Required(AllowEmptyStrings = false)]
        public string DisplayName { get; set; }
    }
}
