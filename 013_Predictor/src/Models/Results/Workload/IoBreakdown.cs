/*
 * Breakdown for IO, with its type fixed to Io and a resource list that starts empty.
 */
using System.Collections.Generic;

namespace Predictor.Models.Results.Workload
{
    public class IoBreakdown : Breakdown
    {
        public override BreakdownType Type => BreakdownType.Io;

        public IList<Resource> Resources { get; set; } = new List<Resource>();
    }
}
