using Core.Filtering;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Core.Extensions
{
	/// <summary>
	/// Extensions for filtering.
	/// </summary>
	public static class FilteringExtensions
	{
		/// <summary>
		/// Filters a sequence of values based on filtering constraints.
		/// </summary>
		/// <param name="source">An <see cref="IQueryable{T}" /> to filter.</param>
		/// <param name="constraints">The constraints.</param>
		/// <typeparam name="T">The element type of the <see cref="IQueryable{T}" />.</typeparam>
		public static IQueryable<T> Where<T>(this IQueryable<T> source, IFilteringConstraints? constraints)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// Null constraints, or a null compiled predicate, leave the source unfiltered.
			var predicate = constraints?.Compile<T>();

			// The predicate stays an expression, so a query provider can translate it.
			return predicate == null ? source : source.Where(predicate);
		}

		/// <summary>
		/// Compiles the constraints into an expression.
		/// </summary>
		public static Expression<Func<T, bool>>? AsExpression<T>(this FilteringConstraints<T>? constraints)
		{
			// Null input gives null, so callers can chain this without a guard.
			if (constraints == null)
				return null;
			return constraints.Compile<T>();
		}
	}
}
