namespace Predictor.EntityFramework.Entities.Plan
{
    /// <summary>
    /// A system named by a stored plan event: a plain system or a host.
    /// </summary>
    public interface IPlanEventSystem
    {
        string Id { get; set; }
        string Name { get; set; }
        string Platform { get; set; }
        string Type { get; set; }
    }
}
