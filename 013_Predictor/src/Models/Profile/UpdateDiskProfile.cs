/*
 * Input for changing a disk profile: a name, a discovered name, a long definition id, and a server
 * count that is 0 unless set.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Profile
{
    public class UpdateDiskProfile
    {
        public string Name { get; set; }

        public UpdateDiskProfileDiscoveredType Discovered { get; set; }

        public long DefinitionId { get; set; }

        public int Servers { get; set; }
    }
}
