/*
 * Builds ExpressionFilteringConstraints from a filter given as query parameters, raw text or an
 * existing lambda. Empty or missing input never fails; it yields constraints with a null
 * predicate, which later And/Or calls replace. Text is always parsed case-insensitively. The
 * two-type overloads resolve property names on TIn, then map the finished lambda to TOut through
 * AutoMapper, so the text is written against the source model.
 */
using AutoMapper;
using Core.Api.Controllers.Query;
using Core.Filtering;
using JetBrains.Annotations;
using System;
using System.Linq.Expressions;

namespace Core.Filter
{
    public class FilterParser : IFilterParser
    {
        private readonly IFilterExpressionParser _parser;
        private readonly IMapper _mapper;

        public FilterParser([NotNull] IFilterExpressionParser parser, [NotNull] IMapper mapper)
        {
            if (parser == null) throw new ArgumentNullException(nameof(parser));
            if (mapper == null) throw new ArgumentNullException(nameof(mapper));
            _parser = parser;
            _mapper = mapper;
        }

        public FilteringConstraints<T> Parse<T>([NotNull] IFilterParameters filter)
        {
            if (filter == null) throw new ArgumentNullException(nameof(filter));
            // Null or empty filter text means "no filtering" and yields an empty constraint set
            // rather than an error.
            if (string.IsNullOrEmpty(filter.Filter))
            {
                return new ExpressionFilteringConstraints<T>(null, _mapper);
            }
            // ignoreCase is passed as true, so string comparisons and enum names in the text are
            // case-insensitive.
            var expression = _parser.ParseFilter<T>(filter.Filter, true);
            return new ExpressionFilteringConstraints<T>(expression, _mapper);
        }

        public FilteringConstraints<TOut> Parse<TIn, TOut>([NotNull] IFilterParameters filter)
        {
            if (filter == null) throw new ArgumentNullException(nameof(filter));
            if (string.IsNullOrEmpty(filter.Filter))
            {
                return new ExpressionFilteringConstraints<TOut>(null, _mapper);
            }
            var from = _parser.ParseFilter<TIn>(filter.Filter, true);
            // The predicate is parsed over TIn and converted to TOut afterwards; a property the
            // mapping cannot carry across fails here, not in the parser.
            var to = _mapper.Map<Expression<Func<TOut, bool>>>(from);
            return new ExpressionFilteringConstraints<TOut>(to, _mapper);
        }

        /// <summary>
        /// Same as the parameters overload, taking the text directly.
        /// </summary>
        public FilteringConstraints<T> Parse<T>(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return new ExpressionFilteringConstraints<T>(null, _mapper);
            }
            var constraints = _parser.ParseFilter<T>(filter, true);
            return new ExpressionFilteringConstraints<T>(constraints, _mapper);
        }

        public FilteringConstraints<TOut> Parse<TIn, TOut>(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return new ExpressionFilteringConstraints<TOut>(null, _mapper);
            }
            var from = _parser.ParseFilter<TIn>(filter, true);
            var to = _mapper.Map<Expression<Func<TOut, bool>>>(from);
            return new ExpressionFilteringConstraints<TOut>(to, _mapper);
        }

        /// <summary>
        /// An existing lambda is wrapped unchanged; null yields an empty constraint set, just as
        /// empty text does.
        /// </summary>
        public FilteringConstraints<T> Parse<T>(Expression<Func<T, bool>> filter)
        {
            if (filter == null)
            {
                return new ExpressionFilteringConstraints<T>(null, _mapper);
            }
            return new ExpressionFilteringConstraints<T>(filter, _mapper);
        }
    }
}
