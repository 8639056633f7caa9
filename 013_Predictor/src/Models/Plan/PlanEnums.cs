/*
 * Plan enums serialized as names. Step length and status use string enum converters, while the
 * add-system kind uses its own converter.
 */
using Core.Serialization;
using Newtonsoft.Json;
using Predictor.Serialization;

namespace Predictor.Models.Plan
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum StepType { Month, Quarter, Year, Custom }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum StatusType { InProgress, Completed, Accepted, Unknown }
}

namespace Predictor.Models.Plan.Events
{
    [JsonConverter(typeof(AddSystemEventTypeConverter))]
    public enum AddSystemEventType { Physical, Cloud }
}
