/*
 * Base for prediction events: a settable order position and a read-only event type.
 */
namespace Predictor.Models.Events
{
    public interface IPredictionEvent
    {
        int Order { get; set; }
        EventType Type { get; }
    }
}
