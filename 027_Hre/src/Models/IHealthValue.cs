/*
 * Any health record carrying a decimal reading that may be null.
 */
namespace Hre.Models
{
    public interface IHealthValue
    {
        decimal? Value { get; set; }
    }
}
