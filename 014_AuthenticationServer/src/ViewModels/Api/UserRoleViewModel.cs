using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Hal;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// Used both for output and for input. On input, the claims list replaces all of the role's
    /// existing claims.
    /// </summary>
    public class UserRoleViewModel : Resource
    {
        /// <summary>
        /// Role identifier.
        /// </summary>
        [Sanitize]
        public string Id { get; set; }

        /// <summary>
        /// Role name.
        /// </summary>
        [Required]
        [Sanitize]
        public string Name { get; set; }


        /// <summary>
        /// Optional, and unlike Id and Name it has no Sanitize attribute.
        /// </summary>
        public string Description { get; set; }

        #region Collections

        /// <summary>
        /// Collection of generated claims (to/from).
        /// </summary>
        public ICollection<AssignedClaimViewModel> Claims { get; set; } = new List<AssignedClaimViewModel>();

        #endregion
    }
}
