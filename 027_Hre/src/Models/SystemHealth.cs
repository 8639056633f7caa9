/*
 * System identity plus group and health data. HreService builds it by merging a stored system with
 * an analytics health row.
 */
namespace Hre.Models
{
    using Shared.Models;

    public class SystemHealth : ISystem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public SystemType Type { get; set; }

        public string Platform { get; set; }

        public string Group { get; set; }

        public IHealthData Data { get; set; }
    }
}
