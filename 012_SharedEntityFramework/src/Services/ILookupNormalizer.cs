/*
 * Turns a key into the form stored for lookups, as used for NormalizedName.
 */
namespace Shared.EntityFramework.Services
{
    public interface ILookupNormalizer
    {
        string Normalize(string key);
    }
}
