/*
 * Input for changing an instance profile, reusing the discovered instance type plus a long
 * definition id.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Profile
{
    public class UpdateInstanceProfile
    {
        public DiscoveredInstance Discovered { get; set; }

        public long DefinitionId { get; set; }
    }
}
