/*
 * A device listed in capacity advice, identified only by its name.
 */
namespace Predictor.Models.Results.Workload.Advice
{
    public class Device
    {
        public string Name { get; set; }
    }
}
