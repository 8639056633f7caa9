/*
 * Holds a plan system's string id, name, platform and type, with no entity base class.
 */
namespace Predictor.EntityFramework.Entities.Plan
{
    public class PlanBaseSystem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Platform { get; set; }
        public string Type { get; set; }
    }
}
