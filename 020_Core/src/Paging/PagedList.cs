using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Sorting;

namespace Core.Paging
{
	/// <inheritdoc />
	public class PagedList<T> : List<T>, IPagedList<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PagedList{T}"/> class.
		/// </summary>
		/// <param name="collection">The collection.</param>
		/// <param name="totalCount">The total count of items.</param>
		/// <param name="constraints">The paging constraints.</param>
		public PagedList(IEnumerable<T> collection, long totalCount, PagingConstraints constraints) : base(collection)
		{
			if (constraints == null)
				throw new ArgumentNullException("constraints");
			// The total can never be smaller than the number of items on this page.
			if (totalCount < Count)
				throw new ArgumentOutOfRangeException("totalCount");
			Total = totalCount;
			// The PagingConstraints setters already guarantee values of at least 1, so the
			// division below cannot be by zero.
			PageSize = constraints.PageSize;
			Page = constraints.PageNumber;
			// For example, 25 items at size 10 give 3 pages. Zero items give 0 pages, so
			// HasNextPage is false.
			TotalPages = (int)Math.Ceiling((double)totalCount / constraints.PageSize);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PagedList{T}"/> class.
		/// </summary>
		/// <param name="collection">The collection.</param>
		/// <param name="totalCount">The total count of items.</param>
		/// <param name="pageSize">The page size.</param>
		/// <param name="pageNumber">The page number.</param>
		public PagedList(IEnumerable<T> collection, long totalCount, int pageSize, int pageNumber) : base(collection)
		{
			if (totalCount < Count)
				throw new ArgumentOutOfRangeException("totalCount");
			// This constructor has no PagingConstraints to rely on, so it checks the bounds itself
			// before dividing.
			if (pageSize < 1)
				throw new ArgumentOutOfRangeException("pageSize");
			if (pageNumber < 1)
				throw new ArgumentOutOfRangeException("pageNumber");
			Total = totalCount;
			PageSize = pageSize;
			Page = pageNumber;
			// Same ceiling as above: 21 items at size 5 give 5 pages.
			TotalPages = (int)Math.Ceiling((double)totalCount / pageSize);
		}

		/// <inheritdoc />
		public long Total { get; }

		/// <inheritdoc />
		public int PageSize { get; }

		/// <inheritdoc />
		public int Page { get; }

		/// <inheritdoc />
		public int TotalPages { get; }

		/// <inheritdoc />
		public bool HasNextPage => Page < TotalPages;

		/// <inheritdoc />
		public bool HasPreviousPage => Page > 1;
	}

	/// <summary>
	/// Builds a <see cref="PagedList{T}"/> from a query for the items and a count of all items.
	/// </summary>
	public static class PagedList
	{
		public static async Task<IPagedList<T>> CreateAsync<T>(Func<PagingConstraints, SortingConstraints, Task<IList<T>>> query, Func<Task<long>> size, PagingConstraints paging, SortingConstraints sorting)
		{
			paging ??= new PagingConstraints();
			var items = await query(paging, sorting).ConfigureAwait(false);
			return new PagedList<T>(items, await size().ConfigureAwait(false), paging);
		}
	}
}
