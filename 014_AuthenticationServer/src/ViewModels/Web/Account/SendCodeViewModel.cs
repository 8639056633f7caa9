/*
 * Holds the two steps of a two-factor sign-in: one picks the provider that sends the code, the
 * other submits the code. Both carry the return URL and remember choices between the steps.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace AuthenticationServer.ViewModels.Web.Account
{
    /// <summary>
    /// The choice of where a two-factor code is sent.
    /// </summary>
    public class SendCodeViewModel
    {
        public CodeProvider SelectedProvider { get; set; }

        /// <summary>
        /// Starts empty rather than null, so a view can iterate it when no options are added.
        /// </summary>
        public ICollection<SelectListItem> Providers { get; set; } = new List<SelectListItem>();

        public string ReturnUrl { get; set; }

        public bool RememberMe { get; set; }
    }

    /// <summary>
    /// The two-factor code form.
    /// </summary>
    public class VerifyCodeViewModel
    {
        [Required]
        public string Provider { get; set; }

        [Required]
        public string Code { get; set; }

        public string ReturnUrl { get; set; }

        public bool RememberBrowser { get; set; }

        public bool RememberMe { get; set; }
    }
}
