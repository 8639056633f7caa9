/*
 * Discovered CPU values for an update, with a settable Name and optional cores, threads and MHz.
 */
namespace Predictor.Models.Profile
{
    public class UpdateCpuProfileDiscoveredType
    {
        public string Name { get; set; }

        public int? TotalCores { get; set; }

        public int? Threads { get; set; }

        public int? MHz { get; set; }
    }
}
