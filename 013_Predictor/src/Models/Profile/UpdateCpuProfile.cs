/*
 * Input for changing a CPU profile: discovered CPU fields and a long definition id.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Profile
{
    public class UpdateCpuProfile
    {
        public UpdateCpuProfileDiscoveredType Discovered { get; set; }

        public long DefinitionId { get; set; }
    }
}
