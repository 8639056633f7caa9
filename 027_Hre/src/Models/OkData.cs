/*
 * Health data for an OK system; it carries only its type.
 */
namespace Hre.Models
{
    public class OkData : IHealthData
    {
        public HealthType Type => HealthType.Ok;
    }
}
