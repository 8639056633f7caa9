/*
 * Name and type text of a discovered instance.
 */
namespace Predictor.EntityFramework.Entities.Profile
{
    public class InstanceDiscoveredType
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
