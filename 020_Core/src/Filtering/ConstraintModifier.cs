using System;
using System.Linq.Expressions;

namespace Core.Filtering
{
	/// <summary>
	/// Modifier to change Constraints.
	/// </summary>
	public abstract class ConstraintModifier : ExpressionVisitor
	{
		/// <summary>
		/// Modifies the specified filtering constraint.
		/// </summary>
		/// <typeparam name="T">The Base Type of the filtering constraint</typeparam>
		/// <param name="constraints">The constraints.</param>
		public FilteringConstraints<T>? Modify<T>(FilteringConstraints<T>? constraints)
		{
			// A null input passes straight through.
			if (constraints == null)
				return null;

			// Visit the Expression then Re-create the modified constraints.
			var results = Visit(constraints.Compile<T>());
			// The visitor must keep the lambda type. If an override returns another expression
			// shape, this cast throws InvalidCastException.
			constraints.Modify((Expression<Func<T, bool>>)results);
			// The same instance is modified in place and returned.
			return constraints;
		}
	}
}
