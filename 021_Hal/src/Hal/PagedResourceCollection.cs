using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Hal
{
    /// <summary>
    ///     Represents a paged resource collection.
    /// </summary>
    /// <typeparam name="T">The type of resource the collection holds.</typeparam>
    public class PagedResourceCollection<T> : ResourceCollection<T>, IPagedResource
    {
        /// <summary>
        ///     Creates a new instance of the <see cref="PagedResourceCollection{T}" /> class.
        /// </summary>
        /// <param name="resourceName">The name of the collection.</param>
        /// <param name="resources">The collection of resources.</param>
        protected internal PagedResourceCollection(string resourceName, IEnumerable<T> resources)
            : base(resourceName, resources)
        {
            // These defaults describe one page holding every item. With 7 items this gives Page 1,
            // PageSize 7 and Total 7, so TotalPages is 1 and there is no next or previous page.
            // With no items, PageSize is 0, which TotalPages counts as zero pages.
            // ToPagedResourceCollection overwrites these values.
            Page = 1;
            PageSize = Count;
            Total = Count;
        }

        /// <summary>
        ///     The total number of items in the paged resource.
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        ///     Current page number.
        /// </summary>
        [IgnoreDataMember]
        public int Page { get; set; }

        /// <summary>
        ///     The number of item per page.
        /// </summary>
        [IgnoreDataMember]
        public int PageSize { get; set; }

        /// <summary>
        ///     The total number of pages that exist.
        /// </summary>
        [IgnoreDataMember]
        public int TotalPages => PageSize <= 0 ? 0 : (int)Math.Ceiling((double)Total / PageSize);

        /// <summary>
        ///     Indicates if there is a subsequent page.
        /// </summary>
        [IgnoreDataMember]
        public bool HasNextPage => Page < TotalPages;

        /// <summary>
        ///     Indicates if there is a previous page.
        /// </summary>
        [IgnoreDataMember]
        public bool HasPreviousPage => Page > 1;
    }
}
