/*
 * Holds shared string constants for metric names, workload labels and a group name; being
 * compile-time constants, their values are built into any code that uses them.
 */
namespace Predictor
{
    public class Constants
    {
        public const string CpuByWorkload = "CPUbyWL";
        public const string Io            = "IO";
        public const string ModelIo       = "ModelIO";
        public const string ModelCpu      = "ModelCPU";
        public const string Cpu = "CPU";
        public const string Busy = "Busy";
        public const string Usage = "usage";
        public const string Rate  = "rate";
        public const string WsWorkload = "Workload";
        public const string WsNone        = "<NONE>";

        public const string BaseSystemGroupName = "Capacity Plans";
    }
}
