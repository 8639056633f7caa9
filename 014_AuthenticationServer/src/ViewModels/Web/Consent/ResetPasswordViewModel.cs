using System.ComponentModel.DataAnnotations;

namespace AuthenticationServer.ViewModels.Web.Consent
{
    /// <summary>
    /// The reset-password form, reached from the link in the reset mail.
    /// </summary>
    public class ResetPasswordViewModel
    {
        [Required]
        public string Username { get; set; }

        [Required]
        public string Code { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [DataType(DataType.Password)]
        [Compare(nameof(Password))]
        public string ConfirmPassword { get; set; }
    }
}
