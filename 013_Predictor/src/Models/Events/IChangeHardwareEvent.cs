namespace Predictor.Models.Events
{
    /// <summary>
    /// An event that changes or removes hardware of one system.
    /// </summary>
    public interface IChangeHardwareEvent
    {
        int Order { get; }
        PredictionEventSystem System { get; }
    }
}
