/*
 * Plain holder for a module's point size name, value and interval, numbers nullable.
 */
namespace Shared.Services.Responses.DataSources
{
    public class DataSourceModulePointSize
    {
        public string Module { get; set; }
        public string Name { get; set; }
        public long? Value { get; set; }
        public long? Interval { get; set; }
    }
}
