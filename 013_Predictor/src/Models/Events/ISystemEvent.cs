/*
 * A prediction event that targets one system, which callers can set.
 */
namespace Predictor.Models.Events
{
    public interface ISystemEvent : IPredictionEvent
    {
        PredictionEventSystem System { get; set; }
    }
}
