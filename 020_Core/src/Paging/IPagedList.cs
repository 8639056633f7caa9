/*
 * Describes one page of a larger list, with the total item count and navigation flags.
 */
using System.Collections.Generic;

namespace Core.Paging
{
    public interface IPagedList<T> : IList<T>
    {
        long Total { get; }
        int PageSize { get; }
        int Page { get; }
        int TotalPages { get; }
        bool HasNextPage { get; }
        bool HasPreviousPage { get; }
    }
}
