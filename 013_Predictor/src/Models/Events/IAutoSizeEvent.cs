/*
 * Marks system events that carry a target platform and an auto-size flag. The cloud variant adds a
 * list of instance definitions.
 */
using Predictor.Models.Hardware;

namespace Predictor.Models.Events
{
    public interface IAutoSizeEvent : ISystemEvent
    {
        PlatformType Platform { get; set; }
        bool AutoSize { get; set; }
    }

    public interface ICloudAutoSizeEvent : IAutoSizeEvent
    {
        System.Collections.Generic.IList<InstanceDefinition> Instances { get; set; }
    }
}
