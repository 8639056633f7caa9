namespace Predictor.Models.Events
{
    /// <summary>
    /// An event that changes or removes hardware of one system.
    /// </summary>
    public interface IChangeHardwareEvent
    {
        PredictionEventSystem System { get; }
    }
}
