/*
 * API shape of a plan event system; every member is a plain string.
 */
namespace Predictor.Api.ViewModels.Plan
{
    public class PlanEventSystemViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Platform { get; set; }
        public string Type { get; set; }
    }
}
