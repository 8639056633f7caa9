/*
 * HAL resource carrying one group's total and unused reclamation counts.
 */
using Hal;

namespace Hre.Api.ViewModels.Reclamation
{
    public class ReclamationByGroupViewModel : Resource
    {
        public string Group { get; set; }
        public int Total { get; set; }
        public int UnUsed { get; set; }
    }
}
