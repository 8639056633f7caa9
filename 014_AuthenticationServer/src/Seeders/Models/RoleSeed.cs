using System.Collections.Generic;

namespace AuthenticationServer.Seeders.Models
{
    /// <summary>
    /// A role the seeder creates when it is missing, with the Permission claims it holds.
    /// </summary>
    public class RoleSeed
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public IList<string> PermissionClaims { get; set; } = new List<string>();
    }
}
