/*
 * Holds only the discovered instance type, as text.
 */
namespace Predictor.Models.Profile
{
    public class DiscoveredInstance
    {
        public string Type { get; set; }
    }
}
