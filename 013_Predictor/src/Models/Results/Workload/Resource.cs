/*
 * One named resource inside an IO breakdown, with its type, service and delay.
 */
namespace Predictor.Models.Results.Workload
{
    public class Resource
    {
        public string Name { get; set; }

        public ResourceType Type { get; set; }

        public decimal Service { get; set; }

        public decimal Delay { get; set; }
    }
}
