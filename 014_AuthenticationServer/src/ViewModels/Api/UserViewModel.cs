using Core.Attributes;
using Hal;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// This view model is used to display user information.
    /// </summary>
    public class UserViewModel : Resource
    {
        #region User

        /// <summary>
        /// The factory takes the same user id it puts here and uses it as the route id in the self
        /// and roles links. IsLockedOut is true when lockout is enabled with an end date, even if
        /// that date has already passed.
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
        /// Get or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Email address used to contact user if needed.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Flag that shows if the user's account is locked out.
        /// </summary>
        public bool IsLockedOut { get; set; }

        #endregion
    }
}
