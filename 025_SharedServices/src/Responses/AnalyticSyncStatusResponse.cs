/*
 * Sync response that also carries a TableDataResult in Result.
 */
using Shared.Services.Responses.Table;

namespace Shared.Services.Responses
{
    public class AnalyticSyncStatusResponse : AnalyticSyncResponse
    {
        public TableDataResult Result { get; set; }
    }
}
