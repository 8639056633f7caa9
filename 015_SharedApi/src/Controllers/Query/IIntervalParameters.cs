namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// A time interval given by start and end times, or by seconds back from now.
    /// </summary>
    public interface IIntervalParameters : ITimeIntervalParameters, IBackIntervalParameters
    {
    }
}
