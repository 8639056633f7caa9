/*
 * Loads the system profile for each requested system id, hands the loaded profiles to the
 * auto-assign service, and saves every profile that service returns, reporting each step to the
 * Hangfire console. Both services are injected and required; the profile service is used twice,
 * first to read and then to write. Cancellation is checked between steps, and a cancellation is
 * logged and rethrown so that Hangfire sees the job as cancelled rather than completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Exceptions;
using Core.Extensions;
using Extensions.Hangfire.Filters;
using Hangfire;
using Hangfire.Console;
using Hangfire.Server;
using Predictor.Services;

namespace Predictor.Jobs
{
    [Retention]
    [AutomaticRetry(Attempts = 0)]
    public class AutoAssignHardwareDefinitionsJob
    {
        private readonly ISystemProfileService _profileService;
        private readonly IAutoAssignSystemProfileService _assignService;

        public AutoAssignHardwareDefinitionsJob(ISystemProfileService profileService, IAutoAssignSystemProfileService assignService)
        {
            _profileService = profileService ?? throw new ArgumentNullException(nameof(profileService));
            _assignService = assignService ?? throw new ArgumentNullException(nameof(assignService));
        }

        public async Task ExecuteAsync(IEnumerable<string> systemIds, PerformContext context)
        {
            try
            {
                if (systemIds is null) throw new ArgumentNullException(nameof(systemIds));
                if (context is null) throw new ArgumentNullException(nameof(context));

                context.CancellationToken.ThrowIfCancellationRequested();
                context.WriteLine($"Retrieving system profiles.");

                var profiles = new List<Models.Profile.SystemProfile>();
                // Ids with no profile are logged and skipped, so one unknown id does not stop the
                // others. Exceptions other than NotFoundException still end the job.
                foreach (var id in systemIds)
                {
                    try
                    {
                        var profile = await _profileService.FindBySystemIdAsync(id, false);
                        profiles.Add(profile);
                    }
                    catch (NotFoundException ex)
                    {
                        context.WriteLine($"System '{id}' was not found.");
                        context.WriteLine(ex.ToString());
                    }

                    context.CancellationToken.ThrowIfCancellationRequested();
                }

                // The job returns normally when no profile could be loaded, including when
                // systemIds is empty, so this case is not reported as a failure.
                if (profiles.Any() == false)
                {
                    context.WriteLine($"No profiles were found.  Exiting.");
                    return;
                }

                context.WriteLine($"Assigning hardware to system profiles.");
                // Only the profiles the service returns are saved; a count of zero means none of
                // the loaded profiles needed assigning.
                var assignedProfiles = await _assignService.ApplyAsync(profiles.ToArray());
                context.CancellationToken.ThrowIfCancellationRequested();

                if (assignedProfiles.Count > 0)
                {
                    context.WriteLine($"{assignedProfiles.Count} system profiles were assigned hardware.");

                    context.WriteLine($"Saving profiles.");

                    var saveCount = 0;
                    // A failed save is logged and the loop moves on, so a later profile can still
                    // be saved.
                    foreach (var profile in assignedProfiles)
                    {
                        var result = await _profileService.UpdateSystemProfileAsync(profile);
                        if (result.Succeeded)
                        {
                            context.WriteLine($"Profile for system '{profile.System?.Id}' saved successfully.");
                            saveCount++;
                        }
                        else
                        {
                            context.WriteLine($"Unable to save profile for system '{profile.System?.Id}'.");
                            context.WriteLine(result.Exception().ToString());
                        }

                        context.CancellationToken.ThrowIfCancellationRequested();
                    }

                    // Partial success counts as success: with 3 assigned profiles and 1 saved, the
                    // job logs "Saved 1 profiles" and ends normally. It fails only when every save
                    // fails.
                    if (saveCount == 0)
                    {
                        context.WriteLine($"Failed. Unable to save any profiles.");
                        throw new Exception("Failed to save all assigned profiles.");
                    }

                    context.WriteLine($"Saved {saveCount} profiles.");
                }
                else
                {
                    context.WriteLine($"0 system profiles were assigned hardware.  All system profiles were already modified.");
                }

                context.CancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                // Catches cancellation from any checkpoint above, logs it, and rethrows it
                // unchanged.
                context.WriteLine($"Job cancelling.");
                throw;
            }
        }
    }
}
