/*
 * Pairs a data source name with a DataSourceManagementAction for it.
 */
namespace Shared.Services.Responses
{
    public class RefreshDataSource
    {
        public string Datasource { get; set; }
        public DataSourceManagementAction Action { get; set; }
    }
}
