namespace Shared.Services.Constraints;

/// <summary>
/// Interval and Back are alternatives; set only one per request.
/// </summary>
public interface IIntervalDataConstraints
{
    //Interval size.  Mutually exclusive of Back properties.
    IInterval Interval { get; set; }

    //Point count to come before start date. Mutually exclusive of Interval object.
    int? Back { get; set; }
}
