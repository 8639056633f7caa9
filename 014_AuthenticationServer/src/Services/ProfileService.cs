/*
 * Supplies profile claims for a subject by loading the user through the Identity user manager and
 * building claims with the claims factory. It replaces the factory's name claim with the user's
 * display name and adds the user name as nameid. It also adds the subject's identity provider as
 * idp and the roles as a JSON groups claim. All of these go to the request, which keeps only the
 * requested types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Duende.IdentityServer.AspNetIdentity;
using Duende.IdentityServer.Extensions;
using Duende.IdentityServer.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Identity.Models;
using IdentityUser = Identity.Models.User;
using System.Security.Claims;
using Claim = System.Security.Claims.Claim;

namespace AuthenticationServer.Services
{
    public class ProfileService : Duende.IdentityServer.AspNetIdentity.ProfileService<IdentityUser>
    {
        public ProfileService(UserManager<IdentityUser> userManager, IUserClaimsPrincipalFactory<IdentityUser> claimsFactory) : base(userManager, claimsFactory)
        {
        }

        public ProfileService(UserManager<IdentityUser> userManager, IUserClaimsPrincipalFactory<IdentityUser> claimsFactory, ILogger<ProfileService> logger) : base(userManager, claimsFactory, logger)
        {
        }

        public override async Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            var sub = context.Subject.GetSubjectId();
            var user = await UserManager.FindByIdAsync(sub);
            
            // An unknown subject is only logged, and no claims are added.
            if (user == null)
            {
                Logger?.LogWarning("No user found matching subject Id: {0}", sub);
            }
            else
            {
                var principal = await ClaimsFactory.CreateAsync(user);
                if (principal == null) throw new Exception("ClaimsFactory failed to create a principal");

                var claims = principal.Claims.ToList();
                
                // Only the first name claim is removed. If the factory emitted a single name, the
                // DisplayName claim added next is the one that remains.
                if(principal.HasClaim(x => x.Type == "name")) {
                    var name = claims.First(x => x.Type == "name");
                    claims.Remove(name);
                }

                claims.Add(new Claim("nameid", user.UserName));
                claims.Add(new Claim("name", user.DisplayName));

                // nameid is added to the requested types whenever name is, because
                // AddRequestedClaims drops claim types that were not requested.
                if (context.RequestedClaimTypes.Contains("name")) {
                    var requestedClaimTypes = context.RequestedClaimTypes.ToList();
                    requestedClaimTypes.Add("nameid");
                    context.RequestedClaimTypes = requestedClaimTypes;
                }

                claims.Add(new Claim("idp", context.Subject.GetIdentityProvider()));
                var roles = await UserManager.GetRolesAsync(user);
                if(roles !=null && roles.Count > 0) {
                    // Roles go in as one claim holding a JSON array, for example ["Admin","User"],
                    // with value type "json". No groups claim is added when the user has no roles.
                    claims.Add(new Claim("groups", JsonSerializer.Serialize(roles), "json"));
                }

                context.AddRequestedClaims(claims);
            }
        }
    }
}
