/*
 * Lists TimeSpan units from milliseconds to minutes; Milliseconds is zero, the default value.
 */
namespace Core.Serialization
{
    public enum TimeSpanGranularity
    {
        Milliseconds,
        Seconds,
        Minutes
    }
}
