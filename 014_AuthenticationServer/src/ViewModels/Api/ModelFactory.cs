/*
 * Converts between identity entities, license objects and application records on one side and
 * HAL-style view models with hypermedia links on the other. The Create overloads build outbound
 * models, and most of them attach a "self" link and sometimes related links by resolving named
 * routes through the injected URL helper. Collection overloads map each item through the
 * single-item overload and wrap the results in a named resource collection. The Parse overloads go
 * the other way: they either build a new entity or copy fields onto one the caller passes in.
 * Validation failures from model state or identity results are flattened into lists of messages
 * per field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;
using BrareRa.Licensing;
using Core.Api.ViewModels;
using Hal;
using Hal.Extensions;
using Identity.Models;
using Claim = Identity.Models.Claim;
using IdentityRoleClaim = Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>;
using IdentityUserClaim = Microsoft.AspNetCore.Identity.IdentityUserClaim<string>;
using IdentityUserLogin = Microsoft.AspNetCore.Identity.IdentityUserLogin<string>;

namespace AuthenticationServer.ViewModels.Api
{
    public class ModelFactory : IModelFactory
    {
        /// <summary>
        /// Turns route names plus route values into the hrefs of every link this factory emits, so
        /// links depend on the routes registered under those names.
        /// </summary>
        private readonly IUrlHelper _urlHelper;
        private readonly ILogger _logger;


        public ModelFactory(IUrlHelper urlHelper, ILoggerFactory logFactory)
        {
            _urlHelper = urlHelper;
            _logger = logFactory.CreateLogger<ModelFactory>();
        }

        /// <summary>
        /// Maps a role claim to its view model with a fixed issuer string, whatever the claim's
        /// source. The role id is not carried over.
        /// </summary>
        public virtual AssignedClaimViewModel Create(IdentityRoleClaim roleClaim)
        {
            return new AssignedClaimViewModel()
            {
                Name = roleClaim.ClaimType,
                Value = roleClaim.ClaimValue,
                Issuer = "www.vendor.example"
            };
        }

        /// <summary>
        /// Same shape as the role-claim overload, and it sets the same fixed issuer, so clients
        /// cannot tell user claims from role claims by issuer.
        /// </summary>
        public virtual AssignedClaimViewModel Create(IdentityUserClaim userClaim)
        {
            return new AssignedClaimViewModel()
            {
                Name = userClaim.ClaimType,
                Value = userClaim.ClaimValue,
                Issuer = "www.vendor.example"
            };
        }

        public virtual UserLoginViewModel Create(IdentityUserLogin userLogin)
        {
            return new UserLoginViewModel
            {
                DisplayName = userLogin.ProviderDisplayName,
                Provider = userLogin.LoginProvider,
                ProviderKey = userLogin.ProviderKey
            };
        }

        /// <summary>
        /// Builds the detailed user view, which holds a self link plus one "Roles" link per role
        /// name. For example, a user in "Admin" and "Auditor" ends up with three links. The user's
        /// claims go through the matching Create overload.
        /// </summary>
        public virtual UserDetailsViewModel Create(User user, IEnumerable<string> userGroups)
        {
            // IsLockedOut is true when lockout is enabled and an end date is set that has not yet
            // passed.
            var model = new UserDetailsViewModel()
            {
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("AuthenticationServer.GetUserById", new { controller = "Users", id = user.Id }), "self")
                },
                // - User
                Id = user.Id,
                UserName = user.UserName,
                // - User Details
                Email = user.Email,
                EmailConfirmed = user.EmailConfirmed,
                PhoneNumber = user.PhoneNumber,
                PhoneNumberConfirmed = user.PhoneNumberConfirmed,
                TwoFactorAuthenticationEnabled = user.TwoFactorEnabled,
                IsLockedOut = user.LockoutEnabled && user.LockoutEnd.HasValue && user.LockoutEnd.Value > DateTimeOffset.UtcNow,
                FirstName = user.FirstName,
                LastName = user.LastName,
                DisplayName = user.DisplayName,
                // - Claims
                Claims = user.Claims.Select(x => Create(x)).ToList()
            };

            // A null role list becomes an empty list, so the link loop below and clients always
            // see a non-null Roles.
            if (userGroups != null)
            {
                // If the argument already implements IList<string>, that same instance is stored
                // rather than a copy, so later changes by the caller show up in the model.
                model.Roles = userGroups as IList<string> ?? userGroups.ToList();
            }
            else
            {
                model.Roles = new List<string>();
            }

            // Each role name adds one link. Duplicate names produce duplicate links.
            foreach (var userGroup in model.Roles)
            {
                model.Links.Add(new Link(_urlHelper.Link("AuthenticationServer.GetRoleByName", new { controller = "Roles", name = userGroup }), "Roles"));
            }

            return model;
        }

        /// <summary>
        /// Summary view for user listings. It has a single "Roles" link to the per-user roles route
        /// instead of one link per role, and it leaves out phone, confirmation flags and claims.
        /// Lockout uses the same test as the detailed view. With lockout enabled and LockoutEnd one
        /// hour ahead it yields true; with LockoutEnd one minute past it yields false.
        /// </summary>
        public virtual UserViewModel Create(User user)
        {
            var model = new UserViewModel()
            {
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("AuthenticationServer.GetUserById", new { controller = "Users", id = user.Id }), "self"),
                    new Link(_urlHelper.Link("AuthenticationServer.GetRolesByUserId", new { controller = "Roles", id = user.Id }), "Roles")
                },
                // - User
                Id = user.Id,
                UserName = user.UserName,
                // - User Details
                Email = user.Email,
                IsLockedOut = user.LockoutEnabled && user.LockoutEnd.HasValue && user.LockoutEnd.Value > DateTimeOffset.UtcNow,
                FirstName = user.FirstName,
                LastName = user.LastName,
                DisplayName = user.DisplayName,
            };

            return model;
        }

        /// <summary>
        /// Each user goes through the summary overload. The collection gets the same GetUsers URL
        /// twice, under the relations "self" and "Create".
        /// </summary>
        public ResourceCollection<UserViewModel> Create(IEnumerable<User> users)
        {
            var resCollection = users.Select(x => Create(x)).ToResourceCollection("Users");

            resCollection.Links.Add(new Link(_urlHelper.Link("AuthenticationServer.GetUsers", new { controller = "Users" }), "self"));
            resCollection.Links.Add(new Link(_urlHelper.Link("AuthenticationServer.GetUsers", new { controller = "Users" }), "Create"));

            return resCollection;
        }

        /// <summary>
        /// Creates a fresh User from the creation fields only. Id, confirmation flags, two-factor
        /// and lockout stay at whatever User's defaults are.
        /// </summary>
        public User Parse(CreateUserViewModel model)
        {
            if (model == null) throw new ArgumentNullException("model");

            var existingIdentity = new User()
            {
                // User
                UserName = model.UserName,
                // UserDetails
                Email = model.Email,
                PhoneNumber = model.PhoneNumber,
                FirstName = model.FirstName,
                LastName = model.LastName
            };

            return existingIdentity;
        }

        /// <summary>
        /// Copies editable fields onto the given user, or onto a new one when none is passed. This
        /// overwrites the user name, email, phone, two-factor flag and names with the model's
        /// values, including nulls.
        /// </summary>
        public User Parse(UserDetailsViewModel model, User user = null)
        {
            if (model == null) throw new ArgumentNullException("model");

            user = user ?? new User();

            // User
            user.UserName = model.UserName;

            // UserDetails
            user.Email = model.Email;
            user.PhoneNumber = model.PhoneNumber;
            user.TwoFactorEnabled = model.TwoFactorAuthenticationEnabled;
            user.FirstName = model.FirstName;
            user.LastName = model.LastName;

            // Lockout can only be cleared here. A model with IsLockedOut false nulls LockoutEnd
            // and unlocks the user. A model with IsLockedOut true leaves LockoutEnd unchanged, so
            // this method never locks anyone.
            if (!model.IsLockedOut)
            {
                user.LockoutEnd = null;
            }

            return user;
        }

        /// <summary>
        /// The routeName argument, when given, is used directly as the self link's href, not
        /// resolved as a route. For example, null gives self and Create links that both point to
        /// the GetRoles URL, while "x" gives only a self link with href "x".
        /// </summary>
        public ResourceCollection<UserRoleViewModel> Create(IEnumerable<Role> roles, string routeName = null)
        {
            var resCollection = roles.Select(x => Create(x)).ToResourceCollection("Roles");

            resCollection.Links.Add(new Link(routeName ?? _urlHelper.Link("AuthenticationServer.GetRoles", new { controller = "Roles" }), "self"));
            if (routeName == null)
            {
                resCollection.Links.Add(new Link(_urlHelper.Link("AuthenticationServer.GetRoles", new { controller = "Roles" }), "Create"));
            }
            return resCollection;
        }

        /// <summary>
        /// Fills a new or existing role from the model. The claim set is replaced wholesale: the
        /// role's Claims collection is emptied in place, then refilled from the model, so claims
        /// missing from the model are dropped.
        /// </summary>
        public Role Parse(UserRoleViewModel model, Role existingRole = null)
        {
            var role = existingRole ?? new Role();

            role.Name = model.Name;
            role.Description = model.Description;
            role.Claims.Clear();
            // A null roleId is passed, so the parsed claims keep their default RoleId. The Parse
            // overload only assigns a role id when it is non-empty.
            foreach (var roleClaim in model.Claims.Select(x => Parse(x, null)))
            {
                role.Claims.Add(roleClaim);
            }

            return role;
        }

        /// <summary>
        /// Parses an assigned claim.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="roleId">The optional role id.</param>
        /// <returns>An assigned claim.</returns>
        public virtual IdentityRoleClaim Parse(AssignedClaimViewModel model, string roleId)
        {
            var claim = new IdentityRoleClaim
            {
                ClaimType = model.Name,
                ClaimValue = model.Value
            };

            // Null or empty ids leave RoleId at its default instead of setting it to an empty
            // string.
            if (!string.IsNullOrEmpty(roleId))
            {
                claim.RoleId = roleId;
            }

            return claim;
        }

        /// <summary>
        /// Besides the self link, each entry in role.Users adds a "Users" link built from that
        /// entry's UserId. Claims go through the matching Create overload.
        /// </summary>
        public UserRoleViewModel Create(Role role)
        {
            var model = new UserRoleViewModel()
            {
                Id = role.Id,
                Name = role.Name,
                Description = role.Description,
                Claims = role.Claims.Select(x => Create(x)).ToList(),
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("AuthenticationServer.GetRoleById", new { id = role.Id }), "self")
                }
            };

            foreach (var userRole in role.Users)
            {
                model.Links.Add(new Link(_urlHelper.Link("AuthenticationServer.GetUserById", new { controller = "Users", id = userRole.UserId }), "Users"));
            }

            return model;
        }

        /// <summary>
        /// As with roles, a supplied routeName becomes the self href verbatim. Only when it is null
        /// is the GetClaims route resolved.
        /// </summary>
        public ResourceCollection<ClaimViewModel> Create(IEnumerable<Claim> claims, string routeName = null)
        {
            if (claims == null) throw new ArgumentNullException("claims");

            var resCollection = claims.Select(x => Create(x)).ToResourceCollection("Claims");
            resCollection.Links.Add(new Link(routeName ?? _urlHelper.Link("AuthenticationServer.GetClaims", new { controller = "Claims" }), "self"));
            return resCollection;
        }

        /// <summary>
        /// Wraps a single claim definition with a self link keyed by its Id.
        /// </summary>
        public ClaimViewModel Create(Claim claim)
        {
            if (claim == null) throw new ArgumentNullException("claim");

            return new ClaimViewModel()
            {
                Type = claim.Type,
                Value = claim.Value,
                DisplayName = claim.DisplayName,
                Description = claim.Description,
                Id = claim.Id,
                Links = new List<Link> { new Link(_urlHelper.Link("AuthenticationServer.GetClaimById", new { controller = "Claims", id = claim.Id }), "self") }
            };
        }

        #region License

        /// <summary>
        /// Passes the hardware id through unchanged, including null or empty values.
        /// </summary>
        public LicenseHardwareIdViewModel CreateHardwareId(string hardwareId)
        {
            return new LicenseHardwareIdViewModel()
            {
                HardwareId = hardwareId,
                Links = new List<Link> { new Link(_urlHelper.Link("AuthenticationServer.GetLicenseHardwareId", new { controller = "License" }), "self") }
            };
        }

        /// <summary>
        /// Null and empty strings both come out as null, so clients see one representation of "no
        /// key".
        /// </summary>
        public LicenseKeyViewModel Create(string licenseKey)
        {
            return new LicenseKeyViewModel()
            {
                LicenseKey = string.IsNullOrEmpty(licenseKey) ? null : licenseKey,
                Links = new List<Link> { new Link(_urlHelper.Link("AuthenticationServer.GetLicenseKey", new { controller = "License" }), "self") }
            };
        }

        /// <summary>
        /// Expiration is sent as Unix milliseconds. DaysToExpiration takes TimeSpan.Days of the
        /// time remaining, which truncates toward zero. Thirty-six hours ahead gives 1, twelve
        /// hours past gives 0, and thirty-six hours past gives -1. Both values are null when the
        /// license has no expiration date.
        /// </summary>
        public LicenseStatusViewModel Create(BrareRa.Licensing.License license)
        {
            if (license == null) throw new ArgumentNullException("license");

            return new LicenseStatusViewModel()
            {
                Expiration = license.ExpirationDate?.ToUnixTimeMilliseconds(),
                DaysToExpiration = license.ExpirationDate?.Subtract(DateTimeOffset.UtcNow).Days,
                Status = CreateStatus(license),
                Type = CreateType(license),
                IsDataCollectionEnabled = license.IsDataCollectionEnabled,
                IsVCMEnterprise = license.IsVCMEnterprise,
                SystemCount = license.SystemCount,
                IsUnlimitedSystems = license.IsUnlimitedSystems,
                Links = new List<Link> { new Link(_urlHelper.Link("AuthenticationServer.GetLicenseStatus", new { controller = "License" }), "self") }
            };
        }

        #endregion

        /// <summary>
        /// Produces one entry per model-state key in dictionary order. A key whose entry has no
        /// errors still yields an entry with an empty list.
        /// </summary>
        public ICollection<ModelStateErrorViewModel> Create(ModelStateDictionary modelState)
        {
            if (modelState == null) throw new ArgumentNullException("modelState");

            return modelState.Select(x => new ModelStateErrorViewModel()
            {
                Field = x.Key,
                Errors = x.Value.Errors.Select(e => e.ErrorMessage).ToList()
            }).ToList();
        }

        /// <summary>
        /// Create model state errors from identity errors.
        /// </summary>
        /// <param name="errors">The errors used to create the model state errors.</param>
        /// <returns>A collection of model state errors based on the identity errors.</returns>
        public ICollection<ModelStateErrorViewModel> Create(IEnumerable<IdentityError> errors)
        {
            if (errors == null) throw new ArgumentNullException("errors");

            // Identity errors are first converted by an extension method, then go through the
            // overload matching its result, so both sources produce the same output shape.
            return Create(errors.ToModelStateErrors());
        }

        /// <summary>
        /// Profile view for a user. Its self and preferences links carry no user id route values.
        /// It includes phone and two-factor but not lockout.
        /// </summary>
        public UserProfileViewModel CreateProfile(User user)
        {
            if (user == null) throw new ArgumentNullException("user");

            return new UserProfileViewModel()
            {
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("AuthenticationServer.GetProfile", new { controller = "Users" }), "self"),
                    new Link(_urlHelper.Link("AuthenticationServer.GetPreferences", new { controller = "Preferences" }), "Preferences")
                },
                Id = user.Id,
                UserName = user.UserName,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                DisplayName = user.DisplayName,
                PhoneNumber = user.PhoneNumber,
                TwoFactorAuthenticationEnabled = user.TwoFactorEnabled
            };
        }

        /// <summary>
        /// Unlike the user-details parse, this requires an existing user and leaves UserName and
        /// lockout untouched. Only contact details, names and the two-factor flag are overwritten.
        /// </summary>
        public User Parse(EditUserProfileViewModel model, User existingUser)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (existingUser == null) throw new ArgumentNullException("existingUser");

            existingUser.Email = model.Email;
            existingUser.PhoneNumber = model.PhoneNumber;
            existingUser.TwoFactorEnabled = model.TwoFactorAuthenticationEnabled;
            existingUser.FirstName = model.FirstName;
            existingUser.LastName = model.LastName;

            return existingUser;
        }

        /// <summary>
        /// The method group resolves to the single-preference overload, so each item gets its own
        /// self link before the collection's self link is added.
        /// </summary>
        public ResourceCollection<PreferenceViewModel> Create(IList<Preference> preferences)
        {
            if (preferences == null) throw new ArgumentNullException("preferences");

            var resCollection = preferences.Select(Create).ToResourceCollection("Preferences");
            resCollection.Links.Add(new Link(_urlHelper.Link("AuthenticationServer.GetPreferences", new { controller = "Preferences" }), "self"));
            return resCollection;
        }

        /// <summary>
        /// The self link is keyed by the preference key, so two preferences with the same key get
        /// identical links.
        /// </summary>
        public PreferenceViewModel Create(Preference preference)
        {
            if (preference == null) throw new ArgumentNullException("preference");

            return new PreferenceViewModel()
            {
                Key = preference.Key,
                Value = preference.Value,
                Links = new List<Link> { new Link(_urlHelper.Link("AuthenticationServer.GetPreference",
                    new { controller = "Preferences", preferenceKey = preference.Key }), "self") }
            };
        }

        /// <summary>
        /// Builds new Preference objects holding only key and value, in input order. Duplicate keys
        /// are kept as they come.
        /// </summary>
        public IList<Preference> Parse(IList<PreferenceViewModel> preferences)
        {
            if (preferences == null) throw new ArgumentNullException("preferences");

            return preferences.Select(x => new Preference
            {
                Key = x.Key,
                Value = x.Value,
            }).ToList();
        }

        /// <summary>
        /// Only Permanent and Trial have a type. Error and any other license type give a null Type
        /// in the status view.
        /// </summary>
        private LicenseStatusType? CreateType(BrareRa.Licensing.License license)
        {
            switch (license.LicenseType)
            {
                case BrareRa.Licensing.LicenseType.Permanent:
                    return LicenseStatusType.Permanent;
                case BrareRa.Licensing.LicenseType.Trial:
                    return LicenseStatusType.Trial;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Permanent reports Ok without checking expiry or validity. For Trial, expiry is checked
        /// before validity, so a trial that is both expired and invalid reports Expired. Error maps
        /// to Invalid, and any other type maps to Error.
        /// </summary>
        private LicenseStatusStatus CreateStatus(BrareRa.Licensing.License license)
        {
            switch (license.LicenseType)
            {
                case BrareRa.Licensing.LicenseType.Error:
                    return LicenseStatusStatus.Invalid;
                case BrareRa.Licensing.LicenseType.Permanent:
                    return LicenseStatusStatus.Ok;
                case BrareRa.Licensing.LicenseType.Trial:
                    if (license.IsExpired) return LicenseStatusStatus.Expired;
                    if (!license.IsValid) return LicenseStatusStatus.Invalid;
                    return LicenseStatusStatus.Ok;
                default:
                    return LicenseStatusStatus.Error;
            }
        }
    }
}
