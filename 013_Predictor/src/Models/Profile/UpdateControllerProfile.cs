/*
 * Input for changing a controller profile: a name, a discovered name, a long definition id, and a
 * server count that is 0 unless set.
 */
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Profile
{
    public class UpdateControllerProfile
    {
        public string Name { get; set; }

        public UpdateControllerProfileDiscoveredType Discovered { get; set; }

        public long DefinitionId { get; set; }

        public int Servers { get; set; }
    }
}
