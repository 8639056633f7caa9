namespace Shared.Models;

public class SystemGroup
{
    public string Name { get; set; }
}

/// <summary>
/// A group with the stored systems it contains.
/// </summary>
public class SystemGroupDetails
{
    public string Name { get; set; }
    public IList<System> Systems { get; set; } = new List<System>();
}
