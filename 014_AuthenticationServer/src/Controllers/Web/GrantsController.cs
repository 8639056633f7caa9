/*
 * Lets a signed-in user see which client applications hold their consent grants and revoke them.
 * Index collects the user's grants from the IdentityServer interaction service, adds client
 * details and resource display names to each, and renders the list. Revoke removes consent for one
 * client, raises a GrantsRevokedEvent carrying the user's subject id, and redirects back to Index
 * so the updated list is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Extensions;
using AuthenticationServer.Filters;
using AuthenticationServer.ViewModels.Web.Grants;

namespace AuthenticationServer.Controllers.Web
{
    /// <summary>
    /// An authenticated user is required because grants are looked up for the current user;
    /// security headers come from a filter resolved through dependency injection.
    /// </summary>
    [Authorize]
    [ServiceFilter(typeof(SecurityHeadersAttribute))]
    public class GrantsController : Controller
    {
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IClientStore _clients;
        private readonly IResourceStore _resources;
        private readonly IEventService _events;

        public GrantsController(IIdentityServerInteractionService interaction,
            IClientStore clients,
            IResourceStore resources,
            IEventService events)
        {
            _interaction = interaction;
            _clients = clients;
            _resources = resources;
            _events = events;
        }

        /// <summary>
        /// Display the grants view model.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Index()
        {
            var vm = await BuildViewModelAsync();
            return View("Index", vm);
        }

        /// <summary>
        /// Post the revoke.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Revoke(string clientId)
        {
            // The event is raised only after revocation returns without throwing, so a failed
            // revoke records no event.
            await _interaction.RevokeUserConsentAsync(clientId);
            await _events.RaiseAsync(new GrantsRevokedEvent(User.GetSubjectId(), clientId));
            // Redirecting after the POST means a browser refresh re-runs Index instead of
            // resubmitting the revoke.
            return RedirectToAction("Index");
        }

        private async Task<GrantsViewModel> BuildViewModelAsync()
        {
            var grants = await _interaction.GetAllUserGrantsAsync();

            var list = new System.Collections.Generic.List<GrantViewModel>();
            foreach (var grant in grants)
            {
                // Grants whose client id no longer resolves to a client are skipped, so the list
                // can be shorter than the set of grants returned.
                var client = await _clients.FindClientByIdAsync(grant.ClientId);
                if (client != null)
                {
                    var resources = await _resources.FindResourcesByScopeAsync(grant.Scopes);

                    // Names fall back to raw identifiers: a client without a name shows its
                    // ClientId, and a resource without a display name shows its Name.
                    var item = new GrantViewModel()
                    {
                        ClientId = client.ClientId,
                        ClientName = client.ClientName ?? client.ClientId,
                        ClientLogoUrl = client.LogoUri,
                        ClientUrl = client.ClientUri,
                        Description = grant.Description,
                        Created = grant.CreationTime,
                        Expires = grant.Expiration,
                        IdentityGrantNames = resources.IdentityResources.Select(x => x.DisplayName ?? x.Name).ToArray(),
                        ApiGrantNames = resources.ApiScopes.Select(x => x.DisplayName ?? x.Name).ToArray()
                    };

                    list.Add(item);
                }
            }

            var vm = new GrantsViewModel
            {
                Grants = list
            };

            return vm;
        }
    }
}
