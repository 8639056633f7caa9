namespace Hal
{
    /// <summary>
    ///     Represents a collection of paginated resources.
    /// </summary>
    public interface IPagedResource : IResourceCollection
    {
        /// <summary>
        ///     The total number of items that exist.  This is not the total number of items in <see cref="ResourceCollection{T}" />
        ///     and should be representative of the total that could exist.
        /// </summary>
        long Total { get; set; }

        /// <summary>
        ///     The current page that this resource represents.
        /// </summary>
        int Page { get; set; }

        /// <summary>
        ///     The size per page.
        /// </summary>
        int PageSize { get; set; }

        /// <summary>
        ///     The total number of pages that exist.
        /// </summary>
        int TotalPages { get; }

        /// <summary>
        ///     Indicates if there's another page after the current page.
        /// </summary>
        bool HasNextPage { get; }

        /// <summary>
        ///     Indicates if there's a previous page that exists before the current page.
        /// </summary>
        bool HasPreviousPage { get; }
    }
}
