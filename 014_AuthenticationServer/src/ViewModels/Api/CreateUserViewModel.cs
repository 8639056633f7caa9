using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Attributes;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// A new user, with the password and roles it starts with.
    /// </summary>
    public class CreateUserViewModel
    {
        [Required]
        [Sanitize]
        public string UserName { get; set; }

        [Required]
        public string Password { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public ICollection<string> Roles { get; set; } = new List<string>();
    }
}
