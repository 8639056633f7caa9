/*
 * Turns a parsed filter tree into a LINQ expression body over one parameter of type T, ready to
 * wrap with Expression.Lambda. Visiting starts at the parse root and recurses through parentheses,
 * negation and AND/OR nodes down to leaf comparisons and boolean flags. Each leaf resolves a
 * dotted property path by reflection into member-access steps, converts the literal text to the
 * property's type, and puts not-null checks on the nullable steps ahead of the comparison.
 * IgnoreCase is read while visiting; it lowercases string sides and makes enum parsing
 * case-insensitive.
 */
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using Core.Filter.Generated;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Core.Filter
{
    /// <summary>
    /// Each visit method returns an Expression built on the shared Parameter. A context type
    /// without an override yields null, which the AND/OR handling rejects.
    /// </summary>
    public class FilterVisitor<T> : FilterBaseVisitor<Expression>
    {
        /// <summary>
        /// Read during each visit, so change it before calling Visit. When true, string comparisons
        /// lowercase both sides, collection contains on strings lowercases elements, and enum names
        /// parse case-insensitively.
        /// </summary>
        public bool IgnoreCase { get; set; } = true;

        public FilterVisitor()
        {
            // All property accesses are built on this single instance, so the result must be
            // wrapped in a lambda with this same Parameter. A new ParameterExpression named x
            // would not bind to them.
            Parameter = Expression.Parameter(typeof(T), "x");
        }

        [NotNull]
        public ParameterExpression Parameter { get; }

        public override Expression VisitParse(Generated.FilterParser.ParseContext context)
        {
            // The root holds one top-level expression and adds nothing of its own.
            return Visit(context.expression());
        }

        public override Expression VisitParenExpression(Generated.FilterParser.ParenExpressionContext context)
        {
            return Visit(context.expression());
        }

        public override Expression VisitNotParenExpression(Generated.FilterParser.NotParenExpressionContext context)
        {
            // Negates the whole inner expression, including any null guards inside it. So a row
            // excluded by a guard inside the parentheses is matched by the negated form.
            return Expression.Not(Visit(context.expression()));
        }

        public override Expression VisitBinaryExpression(Generated.FilterParser.BinaryExpressionContext context)
        {
            switch (context.op.Type)
            {
                case FilterLexer.AND:
                    // AndAlso and OrElse short-circuit, so a guard on the left side stops
                    // evaluation of the right side when it fails.
                    return Expression.AndAlso(
                        VisitWithNullGuard(context.expression(0)),
                        VisitWithNullGuard(context.expression(1)));
                case FilterLexer.OR:
                    return Expression.OrElse(
                        VisitWithNullGuard(context.expression(0)),
                        VisitWithNullGuard(context.expression(1)));
                default:
                    // Any other operator token the grammar produces is reported with its text.
                    throw new InvalidFilterOperationException(context.op.Text);
            }
        }

        private Expression VisitWithNullGuard(IParseTree tree)
        {
            var e = Visit(tree);
            // Visit returns null for a subtree with no override. Expression.AndAlso/OrElse would
            // reject it anyway, so this gives a filter-level error instead.
            if (e == null) throw new InvalidFilterException("Evaluated expression is empty.");
            return e;
        }

        /// <summary>
        /// Builds step1 != null &amp;&amp; step2 != null ... for every step whose type can hold
        /// null, folded from the left. Example: Customer (class) then Age (int?) gives x.Customer
        /// != null &amp;&amp; x.Customer.Age != null. It returns null when no step qualifies, so
        /// callers must check before combining.
        /// </summary>
        private Expression GetNullGuardExpression(List<PropertyContext> contexts)
        {
            var expressions = contexts
                .Where(x => CanBeNull(x.Property.PropertyType))
                .Select(x => Expression.NotEqual(x.Expression, Expression.Constant(null, x.Property.PropertyType)))
                .ToList();
            if (expressions.Any() == false) return null;
            return expressions.Aggregate(Expression.AndAlso);
        }

        /// <summary>
        /// Several values separated by '|' match any of them.
        /// </summary>
        public override Expression VisitPropertyComparison(Generated.FilterParser.PropertyComparisonContext context)
        {
            // Each alternative is built separately and the results are OR-ed. For example, "status
            // eq a|b" becomes (status == a) || (status == b). Every alternative resolves the path
            // again. The later steps replace PropertyContext.Expression, so a shared list would
            // pile ToString/ToLower calls onto the next alternative.
            return context.value().GetText().Split('|').Select(x => VisitPropertyComparison(context, x)).Aggregate(Expression.OrElse);
        }

        private Expression VisitPropertyComparison(Generated.FilterParser.PropertyComparisonContext context, string valueSource)
        {
            // The last step is the property being compared. The earlier steps exist only to be
            // null-guarded.
            var propertyList = GetProperties(context.property().GetText());
            var propertyInfo = propertyList.LastOrDefault();

            if (propertyInfo == null) throw new InvalidFilterException("Filter is empty");
            var isString = propertyInfo.Property.PropertyType == typeof(string);
            var destinationType = propertyInfo.Property.PropertyType;
            Expression nullExpression = null;
            object value = valueSource;
            if (context.op.Type == FilterLexer.CONTAINS)
            {
                // Collection contains means "any element equals the value", not substring search.
                if (IsCollectionType(propertyInfo.Property.PropertyType))
                {
                    var type = GetEnumerableElementType(propertyInfo.Property.PropertyType);
                    // GetSourceValue parses the text as the element type, because it unwraps
                    // collection types.
                    value = GetSourceValue(valueSource, propertyInfo.Property, IgnoreCase);
                    if (IgnoreCase && type == typeof(string))
                    {
                        // Lowered to match the a.ToLower() call in the element lambda below.
                        value = (value as string)?.ToLowerInvariant();
                    }
                    var constant = Expression.Constant(value, type);

                    var pe = Expression.Parameter(GetEnumerableElementType(propertyInfo.Property.PropertyType), "a");
                    // With ignore case on string elements, null elements are skipped before
                    // ToLower is called.
                    var e = IgnoreCase && type == typeof(string)
                        ? Expression.Lambda(
                            Expression.AndAlso(
                                Expression.NotEqual(pe, Expression.Constant(null, typeof(string))),
                                Expression.Equal(Expression.Call(pe, typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)), constant)), pe)
                        : Expression.Lambda(Expression.Equal(pe, constant), pe);
                    var anyMethod = MethodInfoExtensions.GetAnyMethod(propertyInfo.Property.PropertyType.GetGenericArguments()[0]);
                    // The guard list includes the collection itself, so a null collection gives
                    // false instead of calling Any on null.
                    return Expression.AndAlso(GetNullGuardExpression(propertyList), Expression.Call(null, anyMethod, propertyInfo.Expression, e));
                }

                // A non-string scalar under contains is searched through its text. For example,
                // with a root int Age and ignore case, "Age contains 4" becomes x.Age.ToString()
                // != null && x.Age.ToString().ToLower().Contains("4").
                if (!isString)
                {
                    nullExpression = GetNullGuardExpression(propertyList);
                    propertyInfo.Expression = Expression.Call(propertyInfo.Expression, propertyInfo.Property.PropertyType.GetMethod(nameof(string.ToString), Type.EmptyTypes));
                    isString = true;
                    destinationType = typeof(string);
                    nullExpression = nullExpression == null
                        ? Expression.NotEqual(propertyInfo.Expression, Expression.Constant(null, typeof(string)))
                        : Expression.AndAlso(
                            nullExpression,
                            Expression.NotEqual(propertyInfo.Expression, Expression.Constant(null, typeof(string))));
                }
            }
            else
            {
                // Every operator except contains needs the value in the property's own type. A
                // parse failure surfaces as InvalidFilterException.
                value = GetSourceValue(valueSource, propertyInfo.Property, IgnoreCase);
            }
            if (isString && nullExpression == null)
            {
                // With ignore-case, the string itself is guarded because ToLower would throw on
                // null, so a null string fails both eq and ne. Case-sensitive comparisons other
                // than contains leave the last step unguarded, so a null value still compares as
                // not equal.
                nullExpression = GetNullGuardExpression(IgnoreCase || context.op.Type == FilterLexer.CONTAINS ? propertyList : propertyList.Take(propertyList.Count - 1).ToList());
            }
            if (IgnoreCase && isString)
            {
                // Both sides are lowered, the property by ToLower and the literal by
                // ToLowerInvariant. The guard built above is always non-null here, because it
                // covers the string step itself.
                propertyInfo.Expression = Expression.Call(propertyInfo.Expression, typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes));
                value = valueSource.ToLowerInvariant();
                var ignoreCaseConstant = Expression.Constant(value, destinationType);
                var ignoreCaseExpression = GetComparatorExpression(propertyInfo.Expression, ignoreCaseConstant, context.op);
                return Expression.AndAlso(nullExpression, ignoreCaseExpression);
            }

            // Without ignore case, case-sensitive string eq works like this: "Customer.Name eq
            // Bob" yields x.Customer != null && x.Customer.Name == "Bob". A null Name then simply
            // fails eq.
            var constant2 = Expression.Constant(value, destinationType);
            var expressionWithNullGuard = GetComparatorExpression(propertyInfo.Expression, constant2, context.op);
            if (nullExpression != null)
            {
                expressionWithNullGuard = Expression.AndAlso(nullExpression, expressionWithNullGuard);
            }
            return expressionWithNullGuard;
        }

        private Expression GetComparatorExpression(Expression left, Expression right, IToken operand)
        {
            switch (operand.Type)
            {
                case FilterLexer.EQ:
                    return Expression.Equal(left, right);
                case FilterLexer.CONTAINS:
                    // The string.Contains(string) overload. The left side must already be a string
                    // expression.
                    var containsMethodInfo = typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) });
                    var containsMethodCall = Expression.Call(left, containsMethodInfo, right);
                    return containsMethodCall;
                case FilterLexer.NE:
                    return Expression.NotEqual(left, right);
                case FilterLexer.GE:
                    return Expression.GreaterThanOrEqual(left, right);
                case FilterLexer.GT:
                    return Expression.GreaterThan(left, right);
                case FilterLexer.LE:
                    return Expression.LessThanOrEqual(left, right);
                case FilterLexer.LT:
                    return Expression.LessThan(left, right);
                default:
                    throw new InvalidFilterOperationException(operand.Text);
            }
        }

        private bool CanBeNull(Type type)
        {
            // Precedence makes this read (IsValueType && !(is Nullable<>)) ? false : true. So int
            // gives false, while int? and string give true.
            return type.IsValueType && Nullable.GetUnderlyingType(type) != null == false ? false : true;
        }

        public override Expression VisitBooleanProperty(Generated.FilterParser.BooleanPropertyContext context)
        {
            var propertyList = GetProperties(context.property().GetText());
            var propertyInfo = propertyList.LastOrDefault();
            if (propertyInfo == null) throw new InvalidFilterException("Filter is empty");
            var isBool = propertyInfo.Property.PropertyType == typeof(bool);
            // The last step is left out of the guard because its own null state is what the flag
            // tests.
            var guard = GetNullGuardExpression(propertyList.Take(propertyList.Count - 1).ToList());
            if (!isBool && CanBeNull(propertyInfo.Property.PropertyType))
            {
                // A nullable last step, including bool?, is tested for being non-null rather than
                // for being true.
                return Guarded(guard, Expression.NotEqual(propertyInfo.Expression, Expression.Constant(null, propertyInfo.Property.PropertyType)));
            }
            return Guarded(guard, propertyInfo.Expression);
        }

        public override Expression VisitNotBooleanProperty(Generated.FilterParser.NotBooleanPropertyContext context)
        {
            var propertyList = GetProperties(context.property().GetText());
            var propertyInfo = propertyList.LastOrDefault();
            if (propertyInfo == null) throw new InvalidFilterException("Filter is empty");
            var isBool = propertyInfo.Property.PropertyType == typeof(bool);
            var guard = GetNullGuardExpression(propertyList.Take(propertyList.Count - 1).ToList());
            if (!isBool && CanBeNull(propertyInfo.Property.PropertyType))
            {
                return Guarded(guard, Expression.Equal(propertyInfo.Expression, Expression.Constant(null, propertyInfo.Property.PropertyType)));
            }
            return Guarded(guard, Expression.Not(propertyInfo.Expression));
        }

        /// <summary>
        /// A flag behind a null step of its path matches neither its plain nor its negated form.
        /// </summary>
        private static Expression Guarded(Expression guard, Expression expression)
        {
            return guard == null ? expression : Expression.AndAlso(guard, expression);
        }

        /// <summary>
        /// Wraps any conversion error with the property name, the raw text and the type name,
        /// keeping the cause as the inner exception.
        /// </summary>
        private static object GetSourceValue(string value, PropertyInfo property, bool ignoreCase)
        {
            try
            {
                return GetSourceValue(value, property.PropertyType, ignoreCase);
            }
            catch (Exception e)
            {
                throw new InvalidFilterException(
                    $"Property '{property.Name}' has invalid value '{value}' for property type '{property.PropertyType.Name}'.", e);
            }
        }

        private static object GetSourceValue(string value, Type type, bool ignoreCase)
        {
            // A nullable property takes a value of its underlying type.
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type.GetTypeInfo().IsEnum)
            {
                // Enum.Parse accepts a member name or a numeric string. ignoreCase applies only to
                // names.
                return Enum.Parse(type, value, ignoreCase);
            }

            if (IsCollectionType(type))
            {
                var elementType = GetEnumerableElementType(type);
                // A collection property takes a single element value, used by collection contains.
                return GetSourceValue(value, elementType, ignoreCase);
            }

            if (type == typeof(string))
            {
                return value;
            }

            // Other types go through Convert.ChangeType, which parses numbers and dates with the
            // current culture. For example, "42" becomes int 42 for an int property.
            return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// One step of a property path: the reflected property and the member-access expression
        /// that reaches it from Parameter. Expression is settable because the comparison code swaps
        /// in ToString and ToLower calls.
        /// </summary>
        private class PropertyContext
        {
            public PropertyInfo Property { get; set; }

            public Expression Expression { get; set; }
        }

        [NotNull]
        private List<PropertyContext> GetProperties(string propertyName)
        {
            var type = typeof(T);
            Expression propertyExpression = Parameter;
            var properties = new List<PropertyContext>();
            // For example, "customer.name" gives [x.Customer, x.Customer.Name]. Lookup ignores
            // case, but the expression uses the declared name.
            foreach (var s in propertyName.Split('.'))
            {
                var pi = type.GetProperty(s, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (pi == null)
                {
                    // An empty segment, such as from "a..b" or an empty path, also ends here.
                    throw new InvalidFilterException($"Property '{s}' was not found on type '{type.Name}'.");
                }
                // The next segment is looked up on this step's declared type, not on any runtime
                // subtype.
                type = pi.PropertyType;
                propertyExpression = Expression.PropertyOrField(propertyExpression, pi.Name);
                properties.Add(new PropertyContext { Expression = propertyExpression, Property = pi });
            }
            return properties;
        }

        private static Type GetEnumerableElementType(Type type)
        {
            if (type == null)
            {
                return null;
            }

            if (typeof(IEnumerable).IsAssignableFrom(type) == false)
            {
                throw new ArgumentException("type is not an IEnumerable");
            }

            var info = type.GetTypeInfo();
            if (info.IsGenericType == false)
            {
                // Reached only for non-generic enumerables. Arrays give their element type, and
                // other types give null.
                return type.GetElementType();
            }

            // The first generic argument is taken, so List<int> gives int and Dictionary<K,V>
            // gives K.
            return info.GetGenericArguments()[0];
        }

        private static bool IsCollectionType(Type type)
        {
            // Requires a generic type, so arrays such as string[] are not treated as collections
            // and are compared as whole values.
            return
                typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type.IsGenericType && typeof(string) != type;
        }
    }
}
