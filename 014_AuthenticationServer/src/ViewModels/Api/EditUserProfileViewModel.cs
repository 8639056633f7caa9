namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// The fields a user edits in their own profile.
    /// </summary>
    public class EditUserProfileViewModel
    {
        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public bool TwoFactorAuthenticationEnabled { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
