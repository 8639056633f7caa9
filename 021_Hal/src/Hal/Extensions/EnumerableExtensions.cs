using System;
using System.Collections.Generic;

namespace Hal.Extensions
{
    /// <summary>
    ///     Simple extension methods for making somewhat friendly <see cref="ResourceCollection{T}" /> and
    ///     <see cref="PagedResourceCollection{T}" />.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        ///     Extension method for converting a <see cref="IEnumerable{T}" /> to a <see cref="ResourceCollection{T}" />.
        /// </summary>
        /// <typeparam name="T">The enumerable type.</typeparam>
        /// <param name="source">The collection to convert to a resource.</param>
        /// <param name="name">The name of the collection.</param>
        /// <returns>The ResourceCollection.</returns>
        /// <exception cref="ArgumentNullException">
        ///     source
        ///     -or-
        ///     name
        /// </exception>
        public static ResourceCollection<T> ToResourceCollection<T>(this IEnumerable<T> source, string name = "Resources")
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The collection wraps source. An IList is shared with the caller, not copied.
            return new ResourceCollection<T>(name, source);
        }

        /// <summary>
        ///     Extension method for converting an <see cref="IEnumerable{T}" /> to a
        ///     <see cref="PagedResourceCollection{T}" />.
        /// </summary>
        /// <typeparam name="T">The enumerable type.</typeparam>
        /// <param name="source">The collection to convert to a resource.</param>
        /// <param name="total">The total number of items that exist.  E.g. this is not the total number of items in the list.</param>
        /// <param name="page">The current page in the collection.</param>
        /// <param name="pageSize">The number of items per collection.</param>
        /// <param name="name">The name of the collection/list.</param>
        /// <returns>The PagedResourceCollection.</returns>
        /// <exception cref="ArgumentNullException">
        ///     source
        ///     -or-
        ///     name
        /// </exception>
        /// <exception cref="ArgumentException">The <c>pageSize</c> must be greater than zero.</exception>
        public static PagedResourceCollection<T> ToPagedResourceCollection<T>(this IEnumerable<T> source,
            long total,
            int page,
            int pageSize,
            string name = "Resources")
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (pageSize < 1)
            {
                throw new ArgumentException("pageSize must be greater than 0.");
            }

            // Worked example: total 45 with pageSize 10 gives 5 pages, so page 5 is allowed and
            // page 6 throws.
            double totalPages = Math.Ceiling((double)total / pageSize);
            // An empty result has zero pages, but page 1 is still allowed so an empty first page
            // can be returned. Page 2 with total 0 throws.
            if (totalPages < page && (total != 0 || page != 1))
            {
                throw new ArgumentException($"{nameof(page)} must be smaller than total number of pages {totalPages}.");
            }

            // A page of 0 or less passes the page-count check and is rejected here, including page
            // 0 with total 0.
            if (page < 1)
            {
                throw new ArgumentException("page must be greater than 0.");
            }

            // These values replace the constructor's single-page defaults. Total is taken as given
            // and not checked against the number of items passed in.
            return new PagedResourceCollection<T>(name, source)
            {
                PageSize = pageSize,
                Page = page,
                Total = total
            };
        }
    }
}
