using System;
using System.Linq.Expressions;

namespace Core.Filtering
{
	/// <inheritdoc />
	public abstract class FilteringConstraints<TBase> : IFilteringConstraints
	{
		/// <summary>
		/// Compiles the specified constraints for the specific type.
		/// </summary>
		public abstract Expression<Func<T, bool>> Compile<T>();

		/// <summary>
		/// Modifies the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		protected internal abstract void Modify(Expression<Func<TBase, bool>>? expression);

		/// <inheritdoc />
		public abstract void And<T>(Expression<Func<T, bool>>? expression);
		/// <inheritdoc />
		public abstract void And<T>(FilteringConstraints<T>? constraints);
		/// <inheritdoc />
		public abstract void Or<T>(Expression<Func<T, bool>>? expression);
		/// <inheritdoc />
		public abstract void Or<T>(FilteringConstraints<T>? constraints);
	}
}
