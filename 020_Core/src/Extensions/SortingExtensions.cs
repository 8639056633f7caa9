using System;
using System.Linq;
using Core.Sorting;
using Extensions;

namespace Core.Extensions
{
	/// <summary>
	/// Extensions for sorting.
	/// </summary>
	public static class SortingExtensions
	{
		/// <summary>
		/// Sorts a sequence of values based on sorting constraints.
		/// </summary>
		/// <param name="source">An <see cref="IQueryable{T}" /> to sort.</param>
		/// <param name="constraints">The constraints.</param>
		/// <typeparam name="T">The element type of the <see cref="IQueryable{T}" />.</typeparam>
		public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, SortingConstraints constraints)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// Null constraints, a null list or an empty list all leave the source unsorted.
			if (constraints?.Properties == null)
				return source;

			for (var i = 0; i < constraints.Properties.Count; i++)
			{
				// The first property uses OrderBy and the rest use ThenBy, so earlier properties
				// remain the primary keys. The cast is valid because the previous pass returned an
				// ordered query.
				source = i == 0
					? source.Sort(constraints.Properties[i])
					: ((IOrderedQueryable<T>)source).Sort(constraints.Properties[i]);
			}

			return source;
		}

		private static IOrderedQueryable<T> Sort<T>(this IQueryable<T> source, SortingProperty property)
		{
			// Property names are passed on exactly as parsed, including their case.
			return property.Direction == SortDirection.Descending 
				? source.OrderByDescending(property.Name) 
				: source.OrderBy(property.Name);
		}

		private static IOrderedQueryable<T> Sort<T>(this IOrderedQueryable<T> source, SortingProperty property)
		{
			return property.Direction == SortDirection.Descending
				? source.ThenByDescending(property.Name)
				: source.ThenBy(property.Name);
		}

	}
}
