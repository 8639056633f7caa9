/*
 * Lets an ASP.NET Core authorization requirement pass for a User resource when the caller holds
 * one of the listed Permission claims or is that same user, matched by subject ID.
 */
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.Extensions;
using Identity.Models;
using Microsoft.AspNetCore.Authorization;

namespace AuthenticationServer.Authorization
{
    public class IsOwnerHandler : AuthorizationHandler<IsOwnerRequirement, User>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context,
            IsOwnerRequirement requirement, User resource)
        {
            // Either test is enough. The first looks for a Permission claim whose value equals any
            // name in the requirement. The second compares the subject ID with resource.Id. If no
            // names are given, only the ownership test is left. On no match the handler does
            // nothing, so other handlers can still succeed.
            if (requirement.Claims.Any(x => context.User.HasClaim(c => c.Type == "Permission" && c.Value == x)) ||
                context.User.Identity.GetSubjectId() == resource.Id)
            {
                context.Succeed(requirement);
            }

            return Task.CompletedTask;
        }
    }

    public class IsOwnerRequirement : IAuthorizationRequirement
    {
        public string[] Claims { get; }

        public IsOwnerRequirement(params string[] claims)
        {
            Claims = claims;
        }
    }
}
