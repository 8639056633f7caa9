/*
 * One log entry with numeric time and storage time, group, the system object, message, component
 * type, run type and log level.
 */
namespace Hre.Models
{
    using Shared.Models;

    public class KpiLog
    {
        public long Time { get; set; }
        public long TimeStorage { get; set; }
        public string Group { get; set; }
        public ISystem System { get; set; }
        public string Message { get; set; }
        public string ComponentType { get; set; }
        public KpiRunType RunType { get; set; }
        public KpiLogLevel LogLevel { get; set; }
    }
}
