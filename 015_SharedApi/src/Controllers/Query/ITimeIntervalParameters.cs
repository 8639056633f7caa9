namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Both times are nullable so binding never fails when they are omitted. Each implementing
    /// class decides with attributes whether they are required.
    /// </summary>
    public interface ITimeIntervalParameters
    {
        /// <summary>
        /// The minimum start date and time of the data to retrieve. (See Time Format section for usage)
        /// </summary>
        long? StartTime { get; set; }

        /// <summary>
        /// The maximum start date and time of the data to retrieve. (See Time Format section for usage)
        /// </summary>
        long? EndTime { get; set; }
    }
}
