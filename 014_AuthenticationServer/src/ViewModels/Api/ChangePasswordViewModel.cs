using System.ComponentModel.DataAnnotations;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// A password change: the current password and the new one.
    /// </summary>
    public class ChangePasswordViewModel
    {
        public string CurrentPassword { get; set; }

        [Required]
        public string Password { get; set; }
    }
}
