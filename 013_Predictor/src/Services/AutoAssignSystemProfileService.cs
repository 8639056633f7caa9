/*
 * Fills in hardware definitions on system profiles that have not yet been stamped with a
 * modification time. ApplyAsync walks the given profiles and skips any with LastModified set. For
 * each remaining profile it awaits AssignHardwareProfilesAsync, then stamps LastModified with the
 * current UTC time. Assignment maps the profile's platform string to a PlatformType once, then
 * asks the hardware definition service for matches: a CPU and controllers on physical profiles, an
 * instance on cloud profiles, and disks on every profile. A lookup that returns null leaves the
 * existing definition in place.
 */
using Predictor.Models;
using Predictor.Models.Profile;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Predictor.Models.Hardware;
using Microsoft.Extensions.Logging;

namespace Predictor.Services
{
    /// <summary>
    /// Defines methods used for assigning a <see cref="SystemProfile"/> a profile.
    /// </summary>
    public class AutoAssignSystemProfileService : IAutoAssignSystemProfileService
    {
        /// <summary>
        /// Defines an interface for service methods to get <see cref="ISystemHardware"/> for a <see cref="SystemProfile"/>.
        /// </summary>
        private readonly IHardwareDefinitionService _hardwareService;

        /// <summary>
        /// Defines a type for logging.
        /// </summary>
        private readonly ILogger<AutoAssignSystemProfileService> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoAssignSystemProfileService"/> class.
        /// </summary>
        /// <param name="hardwareService">
        ///     Defines an interface for service methods to get <see cref="ISystemHardware"/> for a <see cref="SystemProfile"/>.
        /// </param>
        /// <param name="loggerFactory">Defines a type used for logging.</param>
        public AutoAssignSystemProfileService(IHardwareDefinitionService hardwareService, ILoggerFactory loggerFactory)
        {
            _hardwareService = hardwareService ?? throw new ArgumentNullException(nameof(hardwareService));
            // The null-conditional call skips CreateLogger when the factory is null, so the
            // coalesce falls through to the throw.
            _logger = loggerFactory?.CreateLogger<AutoAssignSystemProfileService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public async Task<IList<SystemProfile>> ApplyAsync(params SystemProfile[] profiles)
        {
            // An empty array is rejected like null, so calling ApplyAsync() with no arguments
            // throws ArgumentNullException.
            if (profiles == null || profiles.Any() == false)
            {
                throw new ArgumentNullException(nameof(profiles));
            }

            var alteredProfiles = new List<SystemProfile>();
            foreach (var profile in profiles)
            {
                // This has been assigned and doesn't need any action.
                if (profile.LastModified.HasValue)
                {
                    // A set LastModified marks a profile as already processed, and such a profile
                    // is left out of the returned list.
                    _logger.LogDebug($"System '{profile.System?.Id}' was already assigned on {profile.LastModified.ToString()}.  Skipping...");
                    continue;
                }

                // Profiles are handled one after another. If a lookup throws, the exception
                // propagates and the returned list is never produced, although earlier profiles
                // were already changed in place.
                await AssignHardwareProfilesAsync(profile);
                // The stamp is written only after assignment finishes, so a profile whose lookup
                // threw keeps a null LastModified and is picked up again by a later call.
                profile.LastModified = DateTimeOffset.UtcNow;
                alteredProfiles.Add(profile);
            }

            // Holds the same instances that were passed in, changed in place and in input order;
            // it is empty when every profile was skipped.
            return alteredProfiles;
        }


        /// <summary>
        /// Resolves the platform in a fixed order: null or empty gives All; an enum name matched
        /// ignoring case comes next; then "aws_ec2" exactly; then any value starting with
        /// "azure_vm", so "Azure_VM_West" gives Azure. Anything else is logged and falls back to
        /// All.
        /// </summary>
        private PlatformType GetPlatformType(string systemPlatform)
        {
            if (string.IsNullOrEmpty(systemPlatform))
            {
                return PlatformType.All;
            }

            // Try to parse the platform as is.
            if (Enum.TryParse<PlatformType>(systemPlatform, ignoreCase: true, out var type))
            {
                return type;
            }

            // Try to know the different cases.
            if (string.Equals("aws_ec2", systemPlatform, StringComparison.OrdinalIgnoreCase))
            {
                return PlatformType.Amazon;
            }

            if (systemPlatform.StartsWith("azure_vm", StringComparison.OrdinalIgnoreCase))
            {
                return PlatformType.Azure;
            }

            _logger.LogDebug($"Unable to parse platform '{systemPlatform}'.  Using ALL platform.");
            return PlatformType.All;
        }

        private async Task AssignHardwareProfilesAsync(SystemProfile profile)
        {
            // The platform is computed once and passed to every definition lookup below.
            PlatformType platform = GetPlatformType(profile.System.Platform);

            // The physical and cloud branches are exclusive. A profile of any other type skips
            // both and receives only disk definitions.
            if (profile is PhysicalSystemProfile physicalProfile)
            {
                // Assign the cpu definition.
                if (physicalProfile.Cpu?.Discovered != null)
                {
                    var cpuDefinition = await _hardwareService.FindCpuDefinitionByDiscoveredTypeAsync(
                        physicalProfile.Cpu.Discovered, platform);

                    if (cpuDefinition != null)
                    {
                        _logger.LogDebug($"Definition '{cpuDefinition.Id}' was found for cpu.");
                        physicalProfile.Cpu.Definition = cpuDefinition;
                    }
                }

                // Assign the controller definitions.
                if (physicalProfile.Controllers != null)
                {
                    foreach (var controller in physicalProfile.Controllers)
                    {
                        // A controller with no discovered type is skipped, and the loop continues
                        // with the next controller.
                        if (controller.Discovered == null) continue;

                        var controllerDefinition = await _hardwareService.FindControllerDefinitionByDiscoveredTypeAsync(
                            controller.Discovered, platform);

                        if (controllerDefinition != null)
                        {
                            _logger.LogDebug($"Definition '{controllerDefinition.Id}' was found for controller '{controller.Name}'.");
                            controller.Definition = controllerDefinition;
                        }
                    }
                }
            }
            else
            {
                if (profile is CloudSystemProfile cloudProfile)
                {
                    // Assign the instance definition.
                    if (cloudProfile.Instance?.Discovered != null)
                    {
                        var instanceDefinition = await _hardwareService.FindInstanceDefinitionByDiscoveredTypeAsync(
                            cloudProfile.Instance.Discovered,
                            platform);

                        if (instanceDefinition != null)
                        {
                            _logger.LogDebug($"Definition '{instanceDefinition.Id}' was found for cloud instance.");
                            cloudProfile.Instance.Definition = instanceDefinition;
                        }
                    }
                }
            }

            // Assign the disk definitions.
            if (profile.Disks != null)
            {
                // Disk assignment runs for every profile kind, after the type-specific branch.
                // Each disk's lookup is awaited in turn.
                foreach (var disk in profile.Disks)
                {
                    if (disk.Discovered == null) continue;

                    var diskDefinition = await _hardwareService.FindDiskDefinitionByDiscoveredTypeAsync(disk.Discovered, platform);
                    if (diskDefinition != null)
                    {
                        _logger.LogDebug($"Definition '{diskDefinition.Id}' was found for disk '{disk.Name}'.");
                        disk.Definition = diskDefinition;
                    }
                }
            }
        }
    }
}
