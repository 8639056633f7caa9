/*
 * Breakdown for CPU, with its type fixed to Cpu.
 */
namespace Predictor.Models.Results.Workload
{
    public class CpuBreakdown : Breakdown
    {
        public override BreakdownType Type => BreakdownType.Cpu;
    }
}
