/*
 * Identifies a system within a plan event, with its platform and type held as strings.
 */
namespace Predictor.Models.Plan
{
    public interface IPlanEventSystem
    {
        string Id { get; set; }
        string Name { get; set; }
        string Platform { get; set; }
        string Type { get; set; }
    }
}
