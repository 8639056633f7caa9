/*
 * Plain data holder for a plan's baseline system, with its id, name, platform and type all as
 * strings.
 */
namespace Predictor.Api.ViewModels.Plan
{
    public class PlanBaseSystemViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Platform { get; set; }
        public string Type { get; set; }
    }
}
