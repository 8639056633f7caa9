using System;

namespace Core.Paging
{
	/// <summary>
	/// Paging Constraints, page size and page number must be at least 1.
	/// </summary>
	public class PagingConstraints
	{
		private int _pageSize;
		private int _pageNumber;

		/// <summary>
		/// The default page size when using paging.
		/// </summary>
		public const int DefaultPageSize = 10;

		/// <summary>
		/// Initializes a new instance of the <see cref="PagingConstraints"/> class.
		/// </summary>
		/// <param name="pageNumber">The page number.</param>
		/// <param name="pageSize">The page size (number of items per page)</param>
		public PagingConstraints(int pageNumber = 1, int pageSize = DefaultPageSize)
		{
			// Both setters run, so an instance built this way never holds a value below 1.
			PageSize = pageSize;
			PageNumber = pageNumber;
		}

		/// <summary>
		/// The page size (number of items per page)
		/// </summary>
		public int PageSize
		{
			get { return _pageSize; }
			set
			{
				// The paging division elsewhere relies on this lower bound.
				if (value < 1)
					throw new ArgumentOutOfRangeException("value", "Page Size cannot be less than 1.");
				_pageSize = value;
			}
		}

		/// <summary>
		/// The page number.
		/// </summary>
		public int PageNumber
		{
			get { return _pageNumber; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException("value", "Page Number cannot be less than 1.");
				_pageNumber = value;
			}
		}
	}
}
