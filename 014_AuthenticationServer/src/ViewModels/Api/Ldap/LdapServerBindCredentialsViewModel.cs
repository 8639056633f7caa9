namespace AuthenticationServer.ViewModels.Api.Ldap
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Bind login for querying the directory. It maps both ways to LdapServerCredentials, and both
    /// fields are required.
    /// </summary>
    public class LdapServerBindCredentialsViewModel
    {
        /// <summary>
        /// Gets or sets the login name.
        /// </summary>
        [Required]
        public string BindDn { get; set; }

        /// <summary>
        /// Gets or sets the login password.
        /// </summary>
        [Required]
        public string Password { get; set; }
    }
}
