using System;

namespace Core.Paging
{
	/// <summary>
	/// Validates the paging constraints
	/// </summary>
	public class DefaultPagingValidator : IPagingValidator
	{
		/// <summary>
		/// Validates the paging. Make sure not to exceed the maximum number of items on the last page and page number is within the total number of pages.
		/// </summary>
		/// <param name="totalCount">Total amount of items.</param>
		/// <param name="paging">The paging .</param>
		public PagingConstraints Validate(long totalCount, PagingConstraints paging)
		{
			//Make sure the paging set has a value
			paging = paging ?? new PagingConstraints(1, 10);

			//calculate total pages
			var totalPages = (int)Math.Ceiling((double)totalCount / paging.PageSize);

			//make sure page is not out of range, if so, shrink down to last page
			if (totalPages < 1)
				paging.PageNumber = 1;
			else if (totalPages < paging.PageNumber)
				paging.PageNumber = totalPages;

			// The caller's instance is changed in place and returned. For example, 25 items at
			// size 10 give 3 pages, so page 5 becomes 3. Zero items clamp the page to 1.
			return paging;
		}
	}
}
