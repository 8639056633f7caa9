/*
 * Binds the sign-up form; its annotations let model validation reject a missing name, address or
 * password.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationServer.ViewModels.Web.Account
{
    /// <summary>
    /// The sign-up form.
    /// </summary>
    public class RegisterViewModel
    {
        [Required]
        public string UserName { get; set; }

        [Required]
        [EmailAddress]
        public string Email { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Validation fails unless this value equals Password.
        /// </summary>
        [DataType(DataType.Password)]
        [Compare(nameof(Password))]
        public string ConfirmPassword { get; set; }

        public string ReturnUrl { get; set; }
    }
}
