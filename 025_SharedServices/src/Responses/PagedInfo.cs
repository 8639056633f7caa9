/*
 * Page number, page size and total item count of a paged result.
 */
namespace Shared.Services.Responses
{
    public class PagedInfo
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int Total { get; set; }
    }
}
