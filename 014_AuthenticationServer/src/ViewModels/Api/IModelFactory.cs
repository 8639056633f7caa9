/*
 * Declares the contract for mapping identity, role, claim, licence and preference entities to and
 * from API view models. Create overloads turn domain objects or collections into view models or
 * HAL ResourceCollection wrappers. They also turn ModelState entries or IdentityError lists into
 * error view models. Parse overloads go the other way, and several take an existing entity,
 * optional or required, next to the incoming model.
 */
using Identity.Models;
using AuthenticationServer.ViewModels.Api;
using Core.Api.ViewModels;
using Hal;
using BrareRa.Licensing;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;

namespace AuthenticationServer.ViewModels.Api
{
    public interface IModelFactory
    {
        UserLoginViewModel Create(IdentityUserLogin<string> userLogin);

        UserDetailsViewModel Create(User user, IEnumerable<string> userGroups);

        UserViewModel Create(User user);

        ResourceCollection<UserViewModel> Create(IEnumerable<User> users);

        User Parse(CreateUserViewModel model);

        User Parse(UserDetailsViewModel model, User user = null);

        UserRoleViewModel Create(Role role);

        ResourceCollection<UserRoleViewModel> Create(IEnumerable<Role> roles, string routeName = null);

        Role Parse(UserRoleViewModel model, Role existingRole = null);

        IdentityRoleClaim<string> Parse(AssignedClaimViewModel model, string roleId);

        ResourceCollection<ClaimViewModel> Create(IEnumerable<Identity.Models.Claim> claims, string routeName = null);

        ClaimViewModel Create(Identity.Models.Claim claim);

        /// <summary>
        /// Has its own name because a Create(string) overload already exists for the licence key,
        /// and C# overloads cannot differ only by return type.
        /// </summary>
        LicenseHardwareIdViewModel CreateHardwareId(string hardwareId);

        LicenseKeyViewModel Create(string licenseKey);

        LicenseStatusViewModel Create(License license);

        ICollection<ModelStateErrorViewModel> Create(ModelStateDictionary modelState);

        ICollection<ModelStateErrorViewModel> Create(IEnumerable<IdentityError> errors);

        UserProfileViewModel CreateProfile(User user);

        User Parse(EditUserProfileViewModel model, User existingUser);

        ResourceCollection<PreferenceViewModel> Create(IList<Preference> preferences);

        PreferenceViewModel Create(Preference preference);

        IList<Preference> Parse(IList<PreferenceViewModel> preferences);
    }
}
