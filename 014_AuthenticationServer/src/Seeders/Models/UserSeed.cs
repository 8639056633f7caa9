using System.Collections.Generic;

namespace AuthenticationServer.Seeders.Models
{
    /// <summary>
    /// A user the seeder creates when it is missing, with its roles and Permission claims.
    /// </summary>
    public class UserSeed
    {
        public string Id { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public ICollection<string> Roles { get; set; } = new List<string>();

        public ICollection<string> PermissionClaims { get; set; } = new List<string>();
    }
}
