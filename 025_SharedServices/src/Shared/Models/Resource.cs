namespace Shared.Models;

/// <summary>
/// One resource of a resource metric (a disk, an interface …).
/// </summary>
public class Resource
{
    public string Name { get; set; }
}
