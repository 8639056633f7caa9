/*
 * Turns ASP.NET Core Identity errors into either one log string or model-state entries keyed by
 * form field. ToModelStateErrors looks at each error's Code and picks a field through a chain of
 * checks, and the first check that matches wins. AddModelErrors runs that mapping on a result's
 * errors and merges the entries into a dictionary the caller already has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Microsoft.AspNetCore.Identity
{
    public static class IdentityErrorExtensions
    {
        /// <summary>
        /// Each error becomes "(Code) Description" on its own line, and an empty sequence gives an
        /// empty string.
        /// </summary>
        public static string ToLogString(this IEnumerable<IdentityError> errors)
        {
            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }

            return string.Join(Environment.NewLine, errors.Select(error => $"({error.Code}) {error.Description}"));
        }

        /// <summary>
        /// Maps each error to the form field it belongs to, so the page can show it next to that
        /// input.
        /// </summary>
        /// <summary>
        /// Adds the result's errors to the model state, each under the field it concerns.
        /// </summary>
        public static ModelStateDictionary AddModelErrors(this ModelStateDictionary source, IdentityResult result)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Only source is checked, so result must not be null; Merge copies the new entries
            // into source, which is returned to allow chaining.
            source.Merge(result.Errors.ToModelStateErrors());
            return source;
        }

        public static ModelStateDictionary ToModelStateErrors(this IEnumerable<IdentityError> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var modelState = new ModelStateDictionary();

            foreach (IdentityError error in source)
            {
                // This exact check has to come before the "Password" prefix check, because
                // "PasswordMismatch" also starts with "Password" and would otherwise be filed
                // under Password instead of ConfirmPassword.
                if (error.Code == "PasswordMismatch")
                {
                    modelState.TryAddModelError("ConfirmPassword", error.Description);
                    continue;
                }

                // The prefix test ignores case, so a code such as "PasswordTooShort" or
                // "passwordRequiresDigit" lands on the Password field.
                if (error.Code.StartsWith("Password", StringComparison.OrdinalIgnoreCase)
                    || error.Code == "UserAlreadyHasPassword")
                {
                    modelState.TryAddModelError("Password", error.Description);
                    continue;
                }

                // Codes such as "InvalidEmail" or "DuplicateEmail" end in "Email" and go to the
                // Email field.
                if (error.Code.EndsWith("Email", StringComparison.OrdinalIgnoreCase))
                {
                    modelState.TryAddModelError("Email", error.Description);
                    continue;
                }

                // Codes such as "InvalidUserName" or "DuplicateUserName" go to UserName.
                if (error.Code.EndsWith("UserName", StringComparison.OrdinalIgnoreCase))
                {
                    modelState.TryAddModelError("UserName", error.Description);
                    continue;
                }

                if (error.Code == "UserNotInRole" || error.Code == "UserAlreadyInRole")
                {
                    modelState.TryAddModelError("Roles", error.Description);
                    continue;
                }

                if (error.Code == "LoginAlreadyAssociated")
                {
                    modelState.TryAddModelError("ExternalLogins", error.Description);
                    continue;
                }

                if (error.Code == "DuplicateRoleName" || error.Code == "InvalidRoleName")
                {
                    modelState.TryAddModelError("Name", error.Description);
                    continue;
                }

                // An empty key makes this a model-level error that is not tied to any input, so
                // any code not matched above still gets shown.
                modelState.TryAddModelError(string.Empty, error.Description);
            }

            return modelState;
        }
    }
}
