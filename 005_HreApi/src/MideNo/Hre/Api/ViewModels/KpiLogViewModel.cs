/*
 * Carries one KPI log entry in API responses: two long time values, a group marked with the
 * Sanitize attribute, the system, the message, the component type, the run type and the log level.
 */
using Core.Attributes;
using Hre.Models;
using Shared.Api.ViewModels.Systems;

namespace Hre.Api.ViewModels
{
    public class KpiLogViewModel
    {
        public long Time { get; set; }

        public long TimeStorage { get; set; }

        [Sanitize]
        public string Group { get; set; }

        public BaseSystemViewModel System { get; set; }

        public string Message { get; set; }

        public string ComponentType { get; set; }

        public KpiRunType RunType { get; set; }

        public KpiLogLevel LogLevel { get; set; }
    }
}
