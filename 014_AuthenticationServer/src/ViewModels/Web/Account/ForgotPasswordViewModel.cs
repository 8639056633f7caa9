using System.ComponentModel.DataAnnotations;

namespace AuthenticationServer.ViewModels.Web.Account
{
    /// <summary>
    /// The forgotten-password form: whose password to reset.
    /// </summary>
    public class ForgotPasswordViewModel
    {
        [Required]
        public string Username { get; set; }
    }

    /// <summary>
    /// The forgotten-username form: the address to send the user name to.
    /// </summary>
    public class ForgotUsernameViewModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }
}
