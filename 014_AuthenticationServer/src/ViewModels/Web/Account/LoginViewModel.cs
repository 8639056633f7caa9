/*
 * Carries the sign-in form's input and the options for rendering it. The two computed properties
 * decide whether the page can skip the local form and go straight to a single external scheme.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace AuthenticationServer.ViewModels.Web.Account
{
    /// <summary>
    /// The sign-in page: what was entered, and which ways to sign in it offers.
    /// </summary>
    public class LoginViewModel
    {
        [Required(ErrorMessage = "Username is required")]
        public string UserName { get; set; }

        [Required(ErrorMessage = "Password is required")]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        public bool RememberMe { get; set; }

        public string ReturnUrl { get; set; }

        public string Provider { get; set; }

        public bool AllowRememberLogin { get; set; } = true;

        public bool EnableLocalLogin { get; set; } = true;

        public IEnumerable<ExternalProviderViewModel> ExternalProviders { get; set; } = [];

        /// <summary>
        /// This is true only when local login is off and exactly one provider is listed. A null
        /// list makes Count null, which does not equal 1.
        /// </summary>
        public bool IsExternalLoginOnly => !EnableLocalLogin && ExternalProviders?.Count() == 1;

        /// <summary>
        /// Single cannot throw here, because IsExternalLoginOnly already required exactly one
        /// provider.
        /// </summary>
        public string ExternalLoginScheme => IsExternalLoginOnly ? ExternalProviders.Single().AuthenticationScheme : null;
    }
}
