using Hal;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// A claim that can be given to roles and users.
    /// </summary>
    public class ClaimViewModel : Resource
    {
        public int Id { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }
    }
}
