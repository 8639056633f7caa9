using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Sorting
{
	/// <summary>
	/// Sorting Constraints for filtering.
	/// </summary>
	public class SortingConstraints
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SortingConstraints"/> class.
		/// </summary>
		public SortingConstraints()
		{
			// An empty list makes OrderBy return the source unchanged.
			Properties = new List<SortingProperty>();
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="SortingConstraints"/> class.
		/// </summary>
		/// <param name="sortExpression">The sort expression as comma seperated properties</param>
		public SortingConstraints(string sortExpression)
		{
			// Only null or empty input is rejected. A string of only commas passes and yields no
			// properties.
			if (string.IsNullOrEmpty(sortExpression))
			{
				throw new ArgumentNullException("sortExpression");
			}

			// "name, -date" gives name ascending, then date descending. Entries are trimmed before
			// the dash check, so " -date" is still descending, but an all-blank entry such as "a,
			// ,b" throws.
			Properties = sortExpression
				.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => new SortingProperty(x.Trim()))
				.ToList();
		}

		/// <summary>
		/// The properties to sort by, in order.
		/// </summary>
		public IList<SortingProperty> Properties { get; set; }
	}

	/// <summary>
	/// Sorting constraint.
	/// </summary>
	public class SortingProperty
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SortingProperty"/> class.
		/// </summary>
		public SortingProperty()
		{
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="SortingProperty"/> class.
		/// </summary>
		/// <param name="property">The property, prefix with - for descending order.</param>
		public SortingProperty(string property)
		{
			if (string.IsNullOrEmpty(property))
			{
				throw new ArgumentNullException("property");
			}

			// Only one leading dash is removed, so "--x" sorts by "-x" descending.
			if (property.StartsWith("-"))
			{
				Name = property.Remove(0, 1);
				Direction = SortDirection.Descending;
			}
			else
			{
				// Direction keeps its default value.
				Name = property;
			}
		}
		/// <summary>
		/// Name of the property
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Sorting direction
		/// </summary>
		public SortDirection Direction { get; set; }
	}
}
