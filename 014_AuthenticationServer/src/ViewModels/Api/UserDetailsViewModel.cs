using System.Collections.Generic;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// Extends the summary user with confirmation flags, two-factor, claims, roles and external
    /// logins. The collections start empty, so they are not null unless a caller sets them to null.
    /// </summary>
    public class UserDetailsViewModel : UserViewModel
    {
        /// <summary>
        /// Is the receipient email confirmed.
        /// </summary>
        public bool EmailConfirmed { get; set; }

        /// <summary>
        /// User phone number.
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Is the receipient phone number confirmed.
        /// </summary>
        public bool PhoneNumberConfirmed { get; set; }

        /// <summary>
        /// Shows if the current user has two factor authentication enabled or not.
        /// </summary>
        public bool TwoFactorAuthenticationEnabled { get; set; }

        #region Collections

        /// <summary>
        /// Holds all claims associated with this user.
        /// </summary>
        public ICollection<AssignedClaimViewModel> Claims { get; set; } = new List<AssignedClaimViewModel>();

        /// <summary>
        /// Holds all roles this user belongs to.
        /// </summary>
        public ICollection<string> Roles { get; set; } = new List<string>();

        /// <summary>
        /// The model factory's user mapping does not fill this, so it stays empty unless it is set
        /// elsewhere.
        /// </summary>
        public ICollection<UserLoginViewModel> ExternalLogins { get; set; } = new List<UserLoginViewModel>();

        #endregion
    }
}
