using Newtonsoft.Json;
using Predictor.EntityFramework.Serialization;

namespace Predictor.EntityFramework.Entities.Plan
{
    /// <summary>
    /// A system named by a stored plan event: a plain system or a host, which the converter tells
    /// apart when the event is read.
    /// </summary>
    [JsonConverter(typeof(PlanEventSystemJsonConverter))]
    public interface IPlanEventSystem
    {
        string Id { get; set; }
        string Name { get; set; }
        string Platform { get; set; }
        string Type { get; set; }
    }
}
