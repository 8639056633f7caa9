/*
 * Turns filter text into a typed predicate by running the generated ANTLR lexer and parser and
 * handing the parse tree to FilterVisitor<T>. The visitor's resulting body is wrapped in a lambda
 * over the visitor's own parameter. Any failure during parsing or building is logged together with
 * the filter text and then rethrown.
 */
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using Core.Filter.Generated;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using System;
using System.Linq.Expressions;

namespace Core.Filter
{
    public class FilterExpressionParser : IFilterExpressionParser
    {
        private readonly ILogger<FilterExpressionParser> _logger;

        public FilterExpressionParser([NotNull] ILoggerFactory logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _logger = logger.CreateLogger<FilterExpressionParser>();
        }

        public Expression<Func<T, bool>> ParseFilter<T>(string filter, bool ignoreCase)
        {
            // This check sits outside the try block, so null or empty text raises
            // ArgumentNullException without being logged.
            if (string.IsNullOrEmpty(filter)) throw new ArgumentNullException(nameof(filter));
            try
            {
                var inputStream = CharStreams.fromString(filter);
                var lexer = new FilterLexer(inputStream);
                var parser = new Generated.FilterParser(new CommonTokenStream(lexer));
                var parseContext = parser.parse();
                var visitor = new FilterVisitor<T> { IgnoreCase = ignoreCase };
                var expression = visitor.Visit(parseContext);
                // A null visit result means the tree yielded no expression at all, which is
                // reported as a malformed filter.
                if (expression == null) throw new InvalidFilterException($"Filter is malformed.");

                // The lambda must use visitor.Parameter, because every property access the visitor
                // built is rooted in that exact parameter instance.
                return Expression.Lambda<Func<T, bool>>(expression, visitor.Parameter);
            }
            catch (Exception e)
            {
                _logger.LogError("Error parsing filter '" + filter + "'.", e);
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers still see InvalidFilterException and its subclasses.
                throw;
            }
        }
    }
}
