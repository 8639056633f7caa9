namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Nullable, so an absent Back leaves StartTime and EndTime in use.
    /// </summary>
    public interface IBackIntervalParameters
    {
        /// <summary>
        /// Seconds to go back from now if 'StartTime' is not specified.  Optional; do not use with 'StartTime'.
        /// </summary>
        int? Back { get; set; }
    }
}
