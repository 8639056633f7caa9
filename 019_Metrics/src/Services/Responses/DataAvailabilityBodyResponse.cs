/*
 * Carries a count and a collection of metric group availability entries as a response body.
 */
using System.Collections.Generic;

namespace Metrics.Services.Responses
{
    public class DataAvailabilityBodyResponse
    {     
        public int Count { get; set; }
        public ICollection<Metrics.Models.MetricGroupAvailability> Data {set; get;}

    }
}
