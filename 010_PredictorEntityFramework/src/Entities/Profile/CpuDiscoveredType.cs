/*
 * Discovered CPU details: model, type, and an optional core count, thread count and clock speed in
 * MHz.
 */
namespace Predictor.EntityFramework.Entities.Profile
{
    public class CpuDiscoveredType
    {
        public string Model { get; set; }
        public string Type { get; set; }
        public int? TotalCores { get; set; }
        public int? Threads { get; set; }
        public int? MHz { get; set; }
    }
}
