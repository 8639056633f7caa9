/*
 * Holds one predicate over TBase and grows it by combining further predicates with AND or OR.
 * Predicates written against another type are mapped to TBase through the AutoMapper instance.
 * Compile maps the stored predicate back out to the caller's type. A null Filter stands for "no
 * constraint yet", so the first combination simply adopts the incoming predicate instead of
 * combining with it.
 */
using AutoMapper;
using Core.Expressions;
using Core.Filtering;
using JetBrains.Annotations;
using System;
using System.Linq.Expressions;

namespace Core.Filter
{
    public class ExpressionFilteringConstraints<TBase> : FilteringConstraints<TBase>
    {
        private readonly IMapper _mapper;

        /// <summary>
        /// The filter may be null, meaning no constraint; the mapper is required because every
        /// cross-type And, Or and Compile goes through it.
        /// </summary>
        internal ExpressionFilteringConstraints([CanBeNull] Expression<Func<TBase, bool>> filter, IMapper mapper)
        {
            if (mapper == null) throw new ArgumentNullException(nameof(mapper));
            Filter = filter;
            _mapper = mapper;
        }

        internal Expression<Func<TBase, bool>> Filter { get; set; }

        public override Expression<Func<T, bool>> Compile<T>()
        {
            return _mapper.Map<Expression<Func<T, bool>>>(Filter);
        }

        public override void And<T>(Expression<Func<T, bool>> expression)
        {
            if (expression == null) throw new ArgumentNullException(nameof(expression));
            // The incoming predicate is first mapped from T to TBase so that both sides of the
            // combination share the element type.
            var e = _mapper.Map<Expression<Func<TBase, bool>>>(expression);
            Filter = Filter == null ? e : Filter.And(e);
        }

        public override void Or<T>(Expression<Func<T, bool>> expression)
        {
            if (expression == null) throw new ArgumentNullException(nameof(expression));
            var e = _mapper.Map<Expression<Func<TBase, bool>>>(expression);
            if (Filter == null)
            {
                Filter = e;
            }
            else
            {
                // The new predicate is not rewritten onto the stored parameter but invoked with
                // it, binding its own parameter by invocation: Filter x => x.A and e y => y.B
                // become x => x.A || Invoke(y => y.B, x).
                var invocationExpression = Expression.Invoke(e, Filter.Parameters);
                Filter = Expression.Lambda<Func<TBase, bool>>(Expression.OrElse(Filter.Body, invocationExpression), Filter.Parameters);
            }
        }

        public override void And<T>(FilteringConstraints<T> constraints)
        {
            if (constraints == null) throw new ArgumentNullException(nameof(constraints));
            // The other constraint set produces its predicate already shaped for TBase, so no
            // mapping is needed here.
            var e = constraints.Compile<TBase>();
            if (Filter == null)
            {
                Filter = e;
            }
            else
            {
                Filter = Filter.And(e);
            }
        }

        public override void Or<T>(FilteringConstraints<T> constraints)
        {
            if (constraints == null) throw new ArgumentNullException(nameof(constraints));
            var e = constraints.Compile<TBase>();
            Filter = Filter == null ? e : Filter.Or(e);
        }

        /// <summary>
        /// Replaces the whole predicate outright rather than combining it with the current one.
        /// </summary>
        protected override void Modify(Expression<Func<TBase, bool>> expression)
        {
            Filter = expression;
        }
    }
}
