using Core.Attributes;
using Hal;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// The current user's own profile. Unlike the user resources, it carries phone and two-factor
    /// data but no lockout state. Profile edits never change Id or UserName.
    /// </summary>
    public class UserProfileViewModel : Resource
    {
        #region User

        /// <summary>
        /// User identifier.
        /// </summary>
        [Sanitize]
        public string Id { get; set; }

        /// <summary>
        /// The user name.
        /// </summary>
        [Sanitize]
        public string UserName { get; set; }

        #endregion

        #region User Details

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// User email address.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// User phone number.
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Shows if the current user has two factor authentication enabled or not.
        /// </summary>
        public bool TwoFactorAuthenticationEnabled { get; set; }

        #endregion
    }
}
