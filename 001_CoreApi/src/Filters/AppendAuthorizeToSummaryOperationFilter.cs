/*
 * Two Swashbuckle operation filters that add authorization details to each generated OpenAPI
 * operation. The first reads the AuthorizeAttribute and AllowAnonymousAttribute instances that
 * GetControllerAndActionAttributes gathers for the endpoint. It turns their roles, and the
 * requirements of their named policies looked up in AuthorizationOptions, into a Markdown
 * "Authentication" section placed ahead of the operation's description. The second checks the
 * action method and its declaring type for AuthorizeAttribute. When one is found, it adds 401 and
 * 403 responses and a security requirement that points at a configured scheme with a fixed scope
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Core.Api.Extensions;

namespace Core.Api.Filters
{
    public class AppendAuthorizeToSummaryOperationFilter : IOperationFilter
    {
        /// <summary>
        /// Read only through Value inside AppendPolicies, so policies are resolved each time an
        /// operation is processed.
        /// </summary>
        private readonly IOptions<AuthorizationOptions> _options;

        public AppendAuthorizeToSummaryOperationFilter(IOptions<AuthorizationOptions> options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var authorizeAttributes = context.ApiDescription
                .GetControllerAndActionAttributes<AuthorizeAttribute>().ToList();

            var allowAnonymousAttributes = context.ApiDescription
                .GetControllerAndActionAttributes<AllowAnonymousAttribute>();

            // Any AllowAnonymousAttribute on the controller or action suppresses the section
            // entirely, even when AuthorizeAttribute is also present.
            if (allowAnonymousAttributes.Any()) return;

            if (authorizeAttributes.Any())
            {
                var authorizationDescription = new StringBuilder();

                // Roles are appended before policies, so the section lists roles first.
                AppendRoles(authorizeAttributes, authorizationDescription);

                AppendPolicies(authorizeAttributes, authorizationDescription);

                if (authorizationDescription.Length > 0)
                {
                    // TrimEnd only strips semicolons at the very end: roles "Admin" plus a policy
                    // requiring an authenticated user gives " Roles: Admin;* **Authenticated
                    // User** \n", where the semicolon stays.
                    operation.Description = "## Authentication ## \n" + 
                                            authorizationDescription.ToString().TrimEnd(';') +
                                            "\n" + operation.Description;
                }
            }
        }

        private static void AppendRoles(
            IEnumerable<AuthorizeAttribute> authorizeAttributes,
            StringBuilder authorizationDescription)
        {
            // Each attribute's Roles string is kept whole and not split on commas, so
            // [Authorize(Roles = "B,A")] appears as "B,A".
            var authorizeRoles = authorizeAttributes
                .Where(a => !string.IsNullOrEmpty(a.Roles))
                .Select(a => a.Roles)
                .OrderBy(role => role).ToList();

            if (authorizeRoles.Any())
            {
                authorizationDescription.Append($" Roles: {string.Join(", ", authorizeRoles)};");
            }
        }

        private void AppendPolicies(
            IEnumerable<AuthorizeAttribute> authorizeAttributes,
            StringBuilder authorizationDescription)
        {
            var authorizePolicies = authorizeAttributes
                .Where(a => !string.IsNullOrEmpty(a.Policy))
                .Select(a => a.Policy)
                .OrderBy(a => a).ToList();

            if (authorizePolicies.Any())
            {
                // Policy names that AuthorizationOptions does not know return null and are dropped
                // without any output.
                var policies = authorizePolicies.Select(x => _options.Value.GetPolicy(x)).Where(x => x != null).ToList();

                // A policy built with RequireAuthenticatedUser carries this requirement, which
                // produces the "Authenticated User" line.
                if (policies.SelectMany(x => x.Requirements.OfType<DenyAnonymousAuthorizationRequirement>()).Any())
                {
                    authorizationDescription.Append("* **Authenticated User** \n");
                }

                // Matches the claim type "scope" exactly, case-sensitively; each requirement
                // becomes one bracketed group, e.g. allowed values read and write give "[read
                // ***or*** write]".
                var authorizeScopes = policies
                    .SelectMany(x => x.Requirements.OfType<ClaimsAuthorizationRequirement>())
                    .Where(x => x.ClaimType == "scope")
                    .Select(x => "[" + string.Join(" ***or*** ", x.AllowedValues) + "]")
                    .ToList();

                if (authorizeScopes.Any())
                {
                    authorizationDescription.Append(
                        $"### Scopes: ### \n{string.Join(" \n", authorizeScopes.Select(x => "* " + x))}\n");
                }

                // Same formatting as scopes, but for requirements whose claim type is exactly
                // "Permission" with a capital P.
                var authorizePermissions = policies
                    .SelectMany(x => x.Requirements.OfType<ClaimsAuthorizationRequirement>())
                    .Where(x => x.ClaimType == "Permission")
                    .Select(x => "[" + string.Join(" ***or*** ", x.AllowedValues) + "]")
                    .ToList();

                if (authorizePermissions.Any())
                {
                    authorizationDescription.Append(
                        $"### Permissions: ### \n{string.Join(" \n", authorizePermissions.Select(x => "* " + x))}\n");
                }
            }
        }
    }

    public class AuthorizeCheckOperationFilter : IOperationFilter
    {
        private readonly string _schemaName;
        private readonly IList<string> _scopes;
        
        public AuthorizeCheckOperationFilter(List<string> scopes, string schemaName = "oauth2")
        {
            _schemaName = schemaName;
            // A null scope list becomes empty, so the security requirement then names the scheme
            // without any scopes.
            _scopes = scopes ?? new List<string>();
        }
        
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // Operations without a backing MethodInfo are left untouched.
            if (!context.ApiDescription.TryGetMethodInfo(out var methodInfo))
            {
                return;
            }

            // Looks at the declaring type (including inherited attributes) and at the method;
            // AllowAnonymousAttribute is not consulted here.
            var isAuthorized = (methodInfo.DeclaringType?.GetCustomAttributes(true)
                .Any(attribute => attribute is AuthorizeAttribute) ?? false)
                || methodInfo.GetCustomAttributes(true).OfType<AuthorizeAttribute>().Any();

            if (isAuthorized)
            {
                // Dictionary Add throws if a 401 or 403 entry already exists on the operation.
                operation.Responses.Add("401", new OpenApiResponse {Description = "Unauthorized"});
                operation.Responses.Add("403", new OpenApiResponse {Description = "Forbidden"});
        
                var oAuthScheme = new OpenApiSecurityScheme
                {
                    Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = _schemaName }
                };
        
                // Replaces any security requirements already set on the operation rather than
                // adding to them.
                operation.Security = new List<OpenApiSecurityRequirement>
                {
                    new OpenApiSecurityRequirement
                    {
                        [oAuthScheme] = _scopes
                    }
                };
            }
        }
    }

}
