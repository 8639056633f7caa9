/*
 * Named resource inside an IO breakdown with service and delay values, linked by IoBreakdownId
 * together with an integer IoBreakdownType.
 */
using Core.EntityFramework.Entities;

namespace Predictor.EntityFramework.Entities.Results.Workload
{
    public class Resource : GenericEntity<int>
    {
        public string Name { get; set; }
        public int Type { get; set; }
        public decimal Service { get; set; }
        public decimal Delay { get; set; }
        public int IoBreakdownId { get; set; }
        public int IoBreakdownType { get; set; }
    }
}
