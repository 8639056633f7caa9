/*
 * Seeds the identity database with permission claims, roles and a default user, in version steps,
 * so that an upgrade applies only the steps newer than the installed version. SeedDataAsync runs
 * EF migrations first. It then invokes each seed action whose version key is greater than the
 * given version, in the dictionary's listed order, and finally saves the shared IdentityContext.
 * Each versioned action builds Claim, RoleSeed or UserSeed data and hands it to SeedClaims,
 * SeedRoles and SeedUsers. Those helpers look items up first, create or attach only what is
 * missing, and log failed results instead of throwing. Later steps depend on earlier ones: the
 * Analyst role used by the 2.5 step and the 'predictor.edit plans' value renamed in the 2.13 step
 * both come from the V1 action.
 */
using AuthenticationServer.Seeders.Models;
using Core.EntityFramework.Services;
using Identity.EntityFramework;
using Identity.Models;
using Identity.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AuthenticationServer.Seeders
{
    public class IdentitySeeder : IContextSeeder
    {
        /// <summary>
        /// Holds the injected UserService, which must be assignable to UserManager&lt;User&gt;; it
        /// serves user lookups, creation, role membership and user claims.
        /// </summary>
        private readonly UserManager<User> _userService;
        /// <summary>
        /// Used by SeedRoles to find roles by name, create them and attach Permission claims to
        /// them.
        /// </summary>
        private readonly RoleService<Role> _roleService;
        /// <summary>
        /// Shared context. Migrations run on it, the 2.13 step queries and changes claims and role
        /// claims on it directly, and its SaveChangesAsync ends each seeding run.
        /// </summary>
        private readonly IdentityContext _context;
        private readonly ILogger<IdentitySeeder> _logger;
        /// <summary>
        /// Looks up and creates claim definitions by type and value, and supplies claim Ids for the
        /// user-claim check in SeedUsers.
        /// </summary>
        private readonly IClaimService<Claim> _claimService;

        // Do NOT reorder versioning, add to the end; reordering will cause claims/roles to not be added on update
        // Multiple seed actions for a single version will get added together, but only once (adding a version that
        // already exists will NOT execute the action again).
        private readonly IDictionary<Version, List<Func<Task>>> _versions;

        /// <summary>
        /// Rejects any null dependency with ArgumentNullException, then builds the version table
        /// from delegates bound to this instance; no seeding happens until SeedDataAsync is called.
        /// </summary>
        public IdentitySeeder(
            IdentityContext context,
            IClaimService<Claim> claimService,
            UserService userService,
            RoleService<Role> roleService,
            ILoggerFactory loggerFactory)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (claimService == null)
            {
                throw new ArgumentNullException(nameof(claimService));
            }

            if (userService == null)
            {
                throw new ArgumentNullException(nameof(userService));
            }

            if (roleService == null)
            {
                throw new ArgumentNullException(nameof(roleService));
            }

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _context = context;
            _claimService = claimService;

            _userService = userService;
            _roleService = roleService;
            _logger = loggerFactory.CreateLogger<IdentitySeeder>();

            // Key 2.5.0 runs Seed_V1_Async before Seed_V2_5_Async, because the latter assigns the
            // Analyst role that V1 creates. A database passed a version below 2.5.0 runs all five
            // actions in the listed order.
            _versions = new Dictionary<Version, List<Func<Task>>>
            {
                {
                    new Version(2, 5, 0),
                    new List<Func<Task>>
                    {
                        Seed_V1_Async,
                        Seed_V2_5_Async
                    }
                },
                {
                    new Version(2, 7, 0),
                    new List<Func<Task>>
                    {
                        Seed_V2_7_Async
                    }
                },
                {
                    new Version(2, 13, 0),
                    new List<Func<Task>>
                    {
                        Seed_V2_13_Async
                    }
                },
                {
                    new Version(2, 25, 0),
                    new List<Func<Task>>
                    {
                        Seed_V2_25_Async
                    }
                }
            };
        }

        /// <summary>
        /// currentVersion is the version already applied. Actions keyed exactly at it are skipped,
        /// so passing 2.13.0 runs only the 2.25.0 action and passing 2.25.0 runs none.
        /// </summary>
        public async Task SeedDataAsync(Version currentVersion)
        {
            if (currentVersion == null)
            {
                throw new ArgumentNullException(nameof(currentVersion));
            }

            // Run migrations
            await _context.Database.MigrateAsync();

            // The filter uses System.Version ordering, in which a missing build component ranks
            // below zero: passing new Version(2, 7) makes 2.7.0 greater, so that action runs
            // again. SelectMany flattens the lists in key enumeration order, and the actions run
            // one at a time.
            foreach (var versionAction in _versions.Where(x => x.Key > currentVersion).SelectMany(x => x.Value))
            {
                // Each action is awaited before the next starts; an exception from any action ends
                // the loop, and the SaveChangesAsync below is not reached.
                await versionAction();
            }

            // Commits changes tracked on the context itself, such as the claim removal and
            // role-claim renames made in Seed_V2_13_Async.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Adds license.edit to Super User and Administrator, then puts every user that currently
        /// has no role into Analyst.
        /// </summary>
        protected async Task Seed_V2_5_Async()
        {
            await SeedRoles(new[]
            {
                new RoleSeed
                {
                    Name = "Super User",
                    Description = "Access to all rights and claims",
                    PermissionClaims = new List<string>
                    {
                        "license.edit"
                    }
                },
                new RoleSeed
                {
                    Name = "Administrator",
                    Description = "Access to all Vityl Products",
                    PermissionClaims = new List<string>
                    {
                        "license.edit"
                    }
                }
            });

            // Handles the fact we added a new role, but want to make sure existing users get it by default.
            var users = await _userService.Users
                .Include(x => x.Roles)
                .Where(x => !x.Roles.Any())
                .ToListAsync();
            // The query loads only users whose Roles collection is empty. Users holding any role,
            // including the seeded admin in Super User, are left unchanged.
            foreach (var user in users)
            {
                const string roleName = "Analyst";

                // Membership is checked through the manager before adding, so a user already in
                // Analyst is logged and skipped.
                var isAnalyst = await _userService.IsInRoleAsync(user, roleName);
                if (isAnalyst)
                {
                    _logger.LogDebug($"User '{user.UserName}' is already in role '{roleName}'.");
                    continue;
                }

                // A failed result is logged with its errors and the loop moves on to the next
                // user; nothing is thrown.
                var result = await _userService.AddToRoleAsync(user, roleName);
                if (result.Succeeded)
                {
                    _logger.LogInformation($"Successfully added user '{user.UserName}' to role '{roleName}'.");
                }
                else
                {
                    _logger.LogError($"Unable to add user '{user.UserName}' to role '{roleName}': {Environment.NewLine + result.Errors.ToLogString()}");
                }
            }
        }

        /// <summary>
        /// Grants ldap.edit to Super User. SeedRoles finds the existing role by name and adds the
        /// claim only if the role lacks it.
        /// </summary>
        protected async Task Seed_V2_7_Async()
        {
            await SeedRoles(new[]
            {
                new RoleSeed
                {
                    Name = "Super User",
                    Description = "Access to all rights and claims",
                    PermissionClaims = new List<string>
                    {
                        "ldap.edit"
                    }
                }
            });
        }

        /// <summary>
        /// Renames the permission value 'predictor.edit plans' (with a space) to
        /// 'predictor.edit.plans'. It then seeds the HRE, administration and
        /// predictor-configuration permissions and attaches them to the four standard roles.
        /// </summary>
        protected async Task Seed_V2_13_Async()
        {
            // Renamed 'predictor.edit plans' claim
            var claim = await _context.Claims.FirstOrDefaultAsync(x => x.Value == "predictor.edit plans");
            // The old claim is present only if the V1 step created it. When it is absent, the
            // removal is skipped and the dotted claim is still seeded.
            if (claim != null)
            {
                _context.Claims.Remove(claim);
            }
            await SeedClaims(new[]
            {
                new Claim
                {
                    Type = "Permission",
                    Value = "predictor.edit.plans",
                    DisplayName = "Vityl Predictor - Edit Plans",
                    Description = "Rights to edit plans in Vityl Predictor",
                }
            });
            // Role claims hold the value as text, so each role claim still carrying the old value
            // is rewritten on its tracked entity. That keeps existing role grants across the
            // rename, and SaveChangesAsync in SeedDataAsync commits the change.
            var claims = await _context.RoleClaims.Where(x => x.ClaimValue == "predictor.edit plans").ToListAsync();
            foreach (var roleClaim in claims)
            {
                roleClaim.ClaimValue = "predictor.edit.plans";
            }

            // Two HRE permissions; both go to Super User and Administrator, and only hre.view goes
            // to Analyst.
            var healthRiskEfficiencyClaims = new[]
            {
                new Claim
                {
                    Type = "Permission",
                    Value = "hre.view",
                    DisplayName = "Vityl HRE - View",
                    Description = "General rights to view Health Risk & Efficiency",
                },
                new Claim
                {
                    Type = "Permission",
                    Value = "hre.edit.pricing",
                    DisplayName = "Vityl HRE - Edit Pricing",
                    Description = "General rights to edit pricing for Health Risk & Efficiency",
                }
            };

            var administrationClaim = new[]
            {
                new Claim
                {
                    Type = "Permission",
                    Value = "admin.services",
                    DisplayName = "Vityl - Administration",
                    Description = "General administration rights for Vityl Products Services",
                }
            };

            // Both configuration permissions are granted to all four standard roles in the
            // SeedRoles call below.
            var predictorConfigurationClaim = new[]
            {
                new Claim
                {
                    Type = "Permission",
                    Value = "predictor.view.config",
                    DisplayName = "Vityl Plans - View Configuration",
                    Description = "General rights to view configurations in Vityl Plans",
                },
                new Claim
                {
                    Type = "Permission",
                    Value = "predictor.edit.config",
                    DisplayName = "Vityl Plans - Edit Configuration",
                    Description = "General rights to edit configurations in Vityl Plans",
                }
            };

            // Add all the stuff
            await SeedClaims(healthRiskEfficiencyClaims.Concat(administrationClaim).Concat(predictorConfigurationClaim));
            // SeedRoles adds only values a role lacks, so each role keeps its earlier claims and
            // gains these. Analyst here also receives the predictor plan and datasource values
            // that V1 did not give it, including the renamed predictor.edit.plans.
            await SeedRoles(new[]
            {
                new RoleSeed
                {
                    Name = "Super User",
                    Description = "Access to all rights and claims",
                    PermissionClaims = new List<string>
                    {
                        "hre.view",
                        "hre.edit.pricing",
                        "admin.services",
                        "predictor.view.config",
                        "predictor.edit.config"
                    }
                },
                new RoleSeed
                {
                    Name = "Administrator",
                    Description = "Access to all Vityl Products",
                    PermissionClaims = new List<string>
                    {
                        "hre.view",
                        "hre.edit.pricing",
                        "admin.services",
                        "predictor.view.config",
                        "predictor.edit.config"
                    }
                },
                new RoleSeed
                {
                    Name = "Analyst",
                    Description = "",
                    PermissionClaims = new List<string>
                    {
                        "hre.view",
                        "predictor.view.config",
                        "predictor.edit.config",
                        "predictor.view.plans",
                        "predictor.edit.plans",
                        "predictor.view.datasource"
                    }
                },
                new RoleSeed
                {
                    Name = "Planner",
                    Description = "",
                    PermissionClaims = new List<string>
                    {
                        "predictor.view.config",
                        "predictor.edit.config"
                    }
                }
            });
        }

        /// <summary>
        /// Creates the saml.edit permission and grants it to Super User and Administrator, seeding
        /// the claim before the role grants as the other steps do.
        /// </summary>
        protected async Task Seed_V2_25_Async()
        {
            // SAML rights
            var samlClaim = new[]
            {
                new Claim
                {
                    Type = "Permission",
                    Value = "saml.edit",
                    DisplayName = "Vityl - Edit SAML Settings",
                    Description = "General rights to edit SAML authentication settings for Vityl Products",
                }
            };
            // SeedClaims skips the claim if a Permission with this value already exists, so
            // running this step again adds nothing.
            await SeedClaims(samlClaim);

            await SeedRoles(new[]
            {
                new RoleSeed
                {
                    Name = "Super User",
                    Description = "Access to all rights and claims",
                    PermissionClaims = new List<string>
                    {
                        "saml.edit",
                    }
                },
                new RoleSeed
                {
                    Name = "Administrator",
                    Description = "Access to all Vityl Products",
                    PermissionClaims = new List<string>
                    {
                        "saml.edit",
                    }
                }
            });
        }

        /// <summary>
        /// Base data: four auth, nine monitor and four predictor permissions, five roles built from
        /// those arrays, and one administrator user. Several roles pick claims by array position,
        /// so reordering or inserting entries changes which role gets which permission.
        /// </summary>
        protected async Task Seed_V1_Async()
        {
            // Authentication rights
            var authClaims = new[]
            {
               new Claim
                {
                    Type = "Permission",
                    Value = "auth.create.user",
                    DisplayName = "Vityl Authentication - Create User",
                    Description = "General rights to create users for Vityl Products",
                },
                new Claim
                {
                    Type = "Permission",
                    Value = "auth.delete.user",
                    DisplayName = "Vityl Authentication - Delete User",
                    Description = "General rights to delete users for Vityl Products",
                },
                new Claim
                {
                    Type = "Permission",
                    Value = "auth.edit.user",
                    DisplayName = "Vityl Authentication - Edit User",
                    Description = "General rights to edit users for Vityl Products",
                },
                new Claim
                {
                    Type = "Permission",
                    Value = "auth.reset.password",
                    DisplayName = "Vityl Authentication - Reset Password",
                    Description = "General rights to reset passwords of users for Vityl Products",
                }
            };

            // Monitor rights
            var monitorClaims = new[]
            {
               new Claim
                {
                    Type = "Permission",
                    Value = "monitor.view.collectors",
                    DisplayName = "Vityl Monitor - Collectors",
                    Description = "General rights to view collectors in Vityl Monitor",
                },
                 new Claim
                {
                    Type = "Permission",
                    Value = "monitor.view.collectors.config",
                    DisplayName = "Vityl Monitor - Collector Configurations",
                    Description = "General rights to view collector configurations in Vityl Monitor",
                },
                  new Claim
                {
                    Type = "Permission",
                    Value = "monitor.view.systems",
                    DisplayName = "Vityl Monitor - Systems",
                    Description = "General rights to view systems in Vityl Monitor",
                },
                     new Claim
                {
                    Type = "Permission",
                    Value = "monitor.create.charts",
                    DisplayName = "Vityl Monitor - Charts",
                    Description = "General rights to create charts in Vityl Monitor",
                },
                         new Claim
                {
                    Type = "Permission",
                    Value = "monitor.create.collectors.config",
                    DisplayName = "Vityl Monitor - Create Collector Configurations",
                    Description = "General rights to create collector configurations in Vityl Monitor",
                },
                             new Claim
                {
                    Type = "Permission",
                    Value = "monitor.edit.collectors.config",
                    DisplayName = "Vityl Monitor - Edit Collector Configurations",
                    Description = "General rights to edit collector configurations in Vityl Monitor",
                },
                                 new Claim
                {
                    Type = "Permission",
                    Value = "monitor.delete.collectors.config",
                    DisplayName = "Vityl Monitor - Delete Collector Configurations",
                    Description = "General rights to delete collector configurations in Vityl Monitor",
                },
                                     new Claim
                {
                    Type = "Permission",
                    Value = "monitor.apply.collectors.config",
                    DisplayName = "Vityl Monitor - Apply Collector Configurations",
                    Description = "General rights to apply collector configurations in Vityl Monitor ",
                },
                 new Claim
                {
                    Type = "Permission",
                    Value = "monitor.edit.retention",
                    DisplayName = "Vityl Monitor - Data Retention",
                    Description = "General rights to edit data retention in Vityl Monitor",
                },
            };

            // Predictor rights
            var predictorClaims = new[]
            {
                new Claim
                {
                    // The space in the second value below is exactly what Seed_V2_13_Async
                    // searches for and rewrites, so the two must match.
                    Type = "Permission",
                    Value = "predictor.view.plans",
                    DisplayName = "Vityl Predictor - Plans",
                    Description = "Rights to view plans in Vityl Predictor",
                },
                new Claim
                {
                    Type = "Permission",
                    Value = "predictor.edit plans",
                    DisplayName = "Vityl Predictor - Edit Plans",
                    Description = "Rights to edit plans in Vityl Predictor",
                },
                new Claim
                {
                    Type = "Permission",
                    Value = "predictor.view.datasource",
                    DisplayName = "Vityl Predictor - Datasources",
                    Description = "Rights to view datasources in Vityl Predictor",
                },
                 new Claim
                {
                    Type = "Permission",
                    Value = "predictor.edit.datasource",
                    DisplayName = "Vityl Predictor - Edit Datasources",
                    Description = "Rights to edit datasources rights in Vityl Predictor",
                }
            };

            // Default roles for the system -- build the list of claims from various locations
            var userRoles = new[]
            {
               new RoleSeed
               {
                    // Values by position: Super User gets all 17 (4 auth + 9 monitor + 4
                    // predictor) and Administrator the 13 monitor and predictor ones. Analyst gets
                    // the first four monitor ones: view collectors, view collector configs, view
                    // systems and create charts. Planner gets predictor view.plans, 'edit plans'
                    // and view.datasource plus monitor items 2 and 3 (view systems, create
                    // charts). Public gets monitor.view.systems and predictor.view.plans.
                    Name = "Super User",
                    Description = "Access to all rights and claims",
                    PermissionClaims = authClaims.Union(monitorClaims).Union(predictorClaims).Select(x => x.Value).ToList()
               },
               new RoleSeed
               {
                    Name = "Administrator",
                    Description = "Access to all Vityl Products",
                    PermissionClaims = monitorClaims.Union(predictorClaims).Select(x => x.Value).ToList()
               },
               new RoleSeed
               {
                    Name = "Analyst",
                    Description = "",
                    PermissionClaims = monitorClaims.Take(4).Select(x => x.Value).ToList()
               },
               new RoleSeed
               {
                    Name = "Planner",
                    Description = "",
                    PermissionClaims = predictorClaims.Take(3).Union(monitorClaims.Skip(2).Take(2)).Select(x => x.Value).ToList()
               },
               new RoleSeed
               {
                    Name = "Public",
                    Description = "",
                    PermissionClaims = new[] { monitorClaims[2].Value, predictorClaims[0].Value }.ToList()
               }
            };

            // The user has a fixed Id, so SeedUsers looks it up by Id rather than by name. It
            // joins Super User, so roles must be seeded before SeedUsers runs.
            var users = new[]
            {
                new UserSeed
                {
                    Id = "b736f994-1f78-456a-9ac2-4ffe2b889f22",
                    UserName = "admin",
                    Password = "admin",
                    Email = "support@authserver.example",
                    Roles = { "Super User" }
                }
            };

            // Claims, then roles, then users: the user is added to a role by name, and the roles
            // list claim values created just before.
            await SeedClaims(authClaims);
            await SeedClaims(monitorClaims);
            await SeedClaims(predictorClaims);
            await SeedRoles(userRoles);
            await SeedUsers(users);
        }

        /// <summary>
        /// Looks each seed up by Id when one is given, otherwise by user name. Existing users are
        /// skipped entirely, so roles and claims are applied only to users created in this call.
        /// </summary>
        protected async Task SeedUsers(IEnumerable<UserSeed> users)
        {
            foreach (var user in users)
            {
                var actualUser = user.Id == null
                    ? await _userService.FindByNameAsync(user.UserName)
                    : await _userService.FindByIdAsync(user.Id);

                // A match means the seed is treated as already applied, even if that user's roles
                // or claims differ from the seed.
                if (actualUser != null)
                {
                    _logger.LogDebug($"User '{actualUser.UserName}' already exists.  Skipping.");
                    continue;
                }

                actualUser = new User { Email = user.Email, UserName = user.UserName, FirstName = user.FirstName, LastName = user.LastName };

                // The key is set only when the seed provides one; otherwise the User's own default
                // Id is kept.
                if (user.Id != null)
                {
                    actualUser.Id = user.Id;
                }

                // CreateAsync hashes the password and runs the manager's validators. On failure
                // only an error is logged, and no roles or claims are applied.
                var result = await _userService.CreateAsync(actualUser, user.Password);
                if (!result.Succeeded) // Just check for succeed, it could fail from duplicate keys if the users are seeded manually
                    _logger.LogError($"Unable to create user '{user.UserName}': {Environment.NewLine + result.Errors.ToLogString()}");

                else
                {
                    _logger.LogInformation($"Successfully created user '{user.UserName}'.");

                    foreach (var roleName in user.Roles)
                    {
                        // Skips roles the new user already has, so a role listed twice in the seed
                        // is added once.
                        var isInRole = await _userService.IsInRoleAsync(actualUser, roleName);
                        if (isInRole)
                        {
                            _logger.LogDebug($"User '{actualUser.UserName}' is already in role '{roleName}'.");
                            continue;
                        }

                        var roleResult = await _userService.AddToRoleAsync(actualUser, roleName);
                        if (roleResult.Succeeded)
                        {
                            _logger.LogInformation($"Successfully added user '{user.UserName}' to role '{roleName}'.");
                        }
                        else
                        {
                            _logger.LogError($"Unable to add user '{user.UserName}' to role '{roleName}': {Environment.NewLine + roleResult.Errors.ToLogString()}");
                        }
                    }

                    // Each value is looked up as a Permission claim definition, and the user gets
                    // it only when none of the user's claims has that definition's Id.
                    foreach (var claimValue in user.PermissionClaims)
                    {
                        var existingClaim = await _claimService.FindAsync("Permission", claimValue);
                        if (actualUser.Claims.All(x => x.Id != existingClaim.Id))
                        {
                            var addClaimResult = await _userService.AddClaimAsync(actualUser, new System.Security.Claims.Claim("Permission", claimValue));
                            if (!addClaimResult.Succeeded)
                            {
                                _logger.LogError($"Unable to add claim '{claimValue}' to user '{actualUser.UserName}': {Environment.NewLine + addClaimResult.Errors.ToLogString()}");
                            }
                            else
                            {
                                _logger.LogInformation($"Successfully added claim '{claimValue}' to user '{actualUser.UserName}'.");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks each claim up by type and value and skips existing ones, so rerunning a step, or
        /// repeating a value across steps, creates no second copy. A failed create is logged and
        /// the loop continues.
        /// </summary>
        protected async Task SeedClaims(IEnumerable<Claim> claims)
        {
            foreach (var claim in claims)
            {
                var existingClaim = await _claimService.FindAsync(claim.Type, claim.Value);
                if (existingClaim != null)
                {
                    _logger.LogDebug($"Claim '{claim.Value}' already exists.  Skipping.");
                    continue;
                }

                var result = await _claimService.CreateAsync(claim);
                if (!result.Succeeded)
                {
                    _logger.LogError($"Unable to create claim '{claim.DisplayName}': {Environment.NewLine + result.Errors.ToLogString()}");
                }
                else
                {
                    _logger.LogInformation($"Successfully created claim '{claim.DisplayName}'.");
                }
            }
        }

        /// <summary>
        /// Finds each role by name and creates it with the seed description when absent; a role
        /// that already exists keeps its stored description. It then adds every listed Permission
        /// value not already among the role's claims.
        /// </summary>
        protected async Task SeedRoles(IEnumerable<RoleSeed> userRoles)
        {
            foreach (var role in userRoles)
            {
                var existingRole = await _roleService.FindByNameAsync(role.Name);
                if (existingRole == null)
                {
                    existingRole = new Role { Name = role.Name, Description = role.Description };

                    var createRoleResult = await _roleService.CreateAsync(existingRole);
                    if (createRoleResult.Succeeded)
                    {
                        _logger.LogInformation($"Successfully created user role '{role}'.");
                    }
                    else
                    {
                        // A failed create is only logged; the method still goes on to the claim
                        // step with the unsaved role object.
                        _logger.LogError($"Unable to create user role '{role}': {Environment.NewLine + createRoleResult.Errors.ToLogString()}");
                    }
                }

                foreach (var claim in role.PermissionClaims)
                {
                    // Matches on both type and value, so claims of other types with the same value
                    // do not count as present.
                    if (!existingRole.Claims.Any(x => x.ClaimType == "Permission" && x.ClaimValue == claim))
                    {
                        // The role claim is built from the type and value text only; it does not
                        // refer to the claim definition that SeedClaims created.
                        var addClaimResult = await _roleService.AddClaimAsync(existingRole, new System.Security.Claims.Claim("Permission", claim));
                        if (!addClaimResult.Succeeded)
                        {
                            _logger.LogError($"Unable to add claim '{claim}' to role '{existingRole.Name}': {Environment.NewLine + addClaimResult.Errors.ToLogString()}");
                        }
                        else
                        {
                            _logger.LogInformation($"Successfully added claim '{claim}' to role '{existingRole.Name}'.");
                        }
                    }
                }
            }
        }
    }
}
