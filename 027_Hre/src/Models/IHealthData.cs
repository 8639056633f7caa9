/*
 * Any health record that reports one HealthType classification.
 */
namespace Hre.Models
{
    public interface IHealthData
    {
        HealthType Type { get; }
    }
}
