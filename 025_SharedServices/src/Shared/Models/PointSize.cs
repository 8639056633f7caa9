namespace Shared.Models;

/// <summary>
/// An interval size a data source offers: its name, its size in seconds and the longest interval
/// (milliseconds) it serves.
/// </summary>
public class PointSize
{
    public string Name { get; set; }
    public long? Value { get; set; }
    public long? Interval { get; set; }
}
