namespace Shared.Services.Constraints;

/// <summary>
/// A time interval for the engine: a start and end time, or a name the engine defines.
/// </summary>
public interface IInterval
{
}
