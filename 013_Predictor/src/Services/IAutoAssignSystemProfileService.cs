/*
 * Takes any number of system profiles as params and asynchronously returns a list of profiles.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Predictor.Models.Profile;

namespace Predictor.Services
{
    public interface IAutoAssignSystemProfileService
    {
        Task<IList<SystemProfile>> ApplyAsync(params SystemProfile[] profiles);
    }
}
