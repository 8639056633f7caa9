namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// A claim given to a role or user.
    /// </summary>
    public class AssignedClaimViewModel
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Issuer { get; set; }
    }
}
