/*
 * The same shape as a log entry, except the system is a plain name string rather than a system
 * object.
 */
namespace Hre.Services.Responses
{
    using Hre.Models;

    public class KpiGroupLog
    {
        public long Time { get; set; }
        public long TimeStorage { get; set; }
        public string Group { get; set; }
        public string System { get; set; }
        public string Message { get; set; }
        public string ComponentType { get; set; }
        public KpiRunType RunType { get; set; }
        public KpiLogLevel LogLevel { get; set; }
    }
}
