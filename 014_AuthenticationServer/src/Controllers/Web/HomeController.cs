/*
 * Shows the error page, filling it with IdentityServer's error details for the given errorId when
 * any are found.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Duende.IdentityServer.Services;
using AuthenticationServer.ViewModels.Web;

namespace AuthenticationServer.Controllers.Web
{
    /// <summary>
    /// The class requires sign-in, but Error carries AllowAnonymous, so the error page also works
    /// for users who are not signed in.
    /// </summary>
    [Authorize]
    public class HomeController : Controller
    {
        private readonly IIdentityServerInteractionService _interaction;

        public HomeController(IIdentityServerInteractionService interaction)
        {
            if (interaction == null) throw new ArgumentNullException(nameof(interaction));
            _interaction = interaction;
        }

        /// <summary>
        /// Show error view.
        /// </summary>
        [AllowAnonymous]
        public async Task<IActionResult> Error(string errorId)
        {
            var vm = new ErrorViewModel();
            // retrieve error details from identityserver
            var message = await _interaction.GetErrorContextAsync(errorId);

            // When no error context is found for the id, the view gets an ErrorViewModel whose
            // Error is not set.
            if (message != null)
            {
                vm.Error = message;
            }

            return View("Error", vm);
        }
    }
}
