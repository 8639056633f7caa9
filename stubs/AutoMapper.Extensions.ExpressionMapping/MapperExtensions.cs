// Stand-in for the AutoMapper.Extensions.ExpressionMapping package (not served): the members that
// the project calls. An expression over one type is rewritten over the type it is mapped to.
using System.Linq.Expressions;
using AutoMapper.Internal;
using AutoMapper.Internal.Mappers;

namespace AutoMapper.Extensions.ExpressionMapping;

public static class MapperExtensions
{
    /// <summary>
    /// Lets the mapper map lambda expressions, such as predicates and queries, between mapped types.
    /// </summary>
    public static IMapperConfigurationExpression AddExpressionMapping(this IMapperConfigurationExpression config)
    {
        ArgumentNullException.ThrowIfNull(config);
        config.Internal().Mappers.Insert(0, new ExpressionMapper());
        return config;
    }

    public static TDestDelegate MapExpression<TDestDelegate>(this IMapper mapper, LambdaExpression expression)
        where TDestDelegate : LambdaExpression =>
        (TDestDelegate)ExpressionMapper.Translate(mapper.ConfigurationProvider.Internal(), expression, typeof(TDestDelegate));
}

internal sealed class ExpressionMapper : IObjectMapper
{
    public bool IsMatch(TypePair context) =>
        typeof(LambdaExpression).IsAssignableFrom(context.SourceType) && typeof(LambdaExpression).IsAssignableFrom(context.DestinationType);

    public Expression MapExpression(IGlobalConfiguration configurationProvider, ProfileMap profileMap, MemberMap memberMap,
        Expression sourceExpression, Expression destExpression) =>
        Expression.Convert(
            Expression.Call(typeof(ExpressionMapper).GetMethod(nameof(Translate))!,
                Expression.Constant(configurationProvider, typeof(IGlobalConfiguration)),
                Expression.Convert(sourceExpression, typeof(LambdaExpression)),
                Expression.Constant(destExpression.Type)),
            destExpression.Type);

    /// <summary>
    /// The lambda rewritten as <paramref name="destinationType"/> (an Expression&lt;TDelegate&gt;).
    /// </summary>
    public static LambdaExpression Translate(IGlobalConfiguration configuration, LambdaExpression source, Type destinationType)
    {
        if (source == null)
            return null;

        var destinationDelegate = destinationType.IsSubclassOf(typeof(LambdaExpression)) && destinationType.IsGenericType
            ? destinationType.GetGenericArguments()[0]
            : source.Type;
        if (destinationDelegate == source.Type)
            return source;

        var types = new Dictionary<Type, Type>();
        var sourceArguments = source.Type.GetGenericArguments();
        var destinationArguments = destinationDelegate.GetGenericArguments();
        for (var i = 0; i < Math.Min(sourceArguments.Length, destinationArguments.Length); i++)
            Pair(sourceArguments[i], destinationArguments[i], types);

        return (LambdaExpression)new Rewriter(configuration, types).Visit(source);
    }

    private static void Pair(Type source, Type destination, IDictionary<Type, Type> types)
    {
        if (source == destination || types.ContainsKey(source))
            return;

        types[source] = destination;
        if (source.IsGenericType && destination.IsGenericType && source.GetGenericTypeDefinition() == destination.GetGenericTypeDefinition())
        {
            var sourceArguments = source.GetGenericArguments();
            var destinationArguments = destination.GetGenericArguments();
            for (var i = 0; i < sourceArguments.Length; i++)
                Pair(sourceArguments[i], destinationArguments[i], types);
        }
    }

    private sealed class Rewriter(IGlobalConfiguration configuration, IDictionary<Type, Type> types) : ExpressionVisitor
    {
        private readonly Dictionary<ParameterExpression, ParameterExpression> _parameters = new();

        private Type Substitute(Type type)
        {
            if (types.TryGetValue(type, out var mapped))
                return mapped;
            if (type.IsArray)
                return Substitute(type.GetElementType()!).MakeArrayType();
            if (type.IsGenericType)
            {
                var arguments = type.GetGenericArguments().Select(Substitute).ToArray();
                return arguments.SequenceEqual(type.GetGenericArguments()) ? type : type.GetGenericTypeDefinition().MakeGenericType(arguments);
            }

            return type;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            if (!_parameters.TryGetValue(node, out var parameter))
            {
                var type = Substitute(node.Type);
                parameter = type == node.Type ? node : Expression.Parameter(type, node.Name);
                _parameters[node] = parameter;
            }

            return parameter;
        }

        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            var parameters = node.Parameters.Select(x => (ParameterExpression)VisitParameter(x)).ToList();
            var body = Visit(node.Body);
            var delegateType = Substitute(typeof(T));
            var returnType = delegateType.GetMethod("Invoke")!.ReturnType;
            if (body.Type != returnType && returnType != typeof(void))
                body = Expression.Convert(body, returnType);
            return Expression.Lambda(delegateType, body, node.Name, parameters);
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            var target = Visit(node.Expression);
            if (target == null || target.Type == node.Expression!.Type)
                return node.Update(target);

            return MapMember(target, node.Expression.Type, node.Member);
        }

        /// <summary>
        /// The member of the new type that the type maps relate to <paramref name="member"/>.
        /// </summary>
        private Expression MapMember(Expression target, Type sourceType, System.Reflection.MemberInfo member)
        {
            // A map from the new type to the old one: the old member is made from new members.
            var typeMap = configuration.ResolveTypeMap(target.Type, sourceType);
            var propertyMap = typeMap?.PropertyMaps.FirstOrDefault(x => x.DestinationName == member.Name);
            if (propertyMap?.CustomMapExpression is { } custom)
                return new Replacer(custom.Parameters[0], target).Visit(custom.Body)!;
            if (propertyMap?.SourceMembers.Length > 0)
                return propertyMap.SourceMembers.Aggregate(target, Expression.MakeMemberAccess);

            // A map from the old type to the new one: the member that the old one fills.
            var reverse = configuration.ResolveTypeMap(sourceType, target.Type)?.PropertyMaps
                .FirstOrDefault(x => x.SourceMembers.Length == 1 && x.SourceMembers[0].Name == member.Name);
            if (reverse != null)
                return Expression.MakeMemberAccess(target, reverse.DestinationMember);

            return Expression.PropertyOrField(target, member.Name);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var target = Visit(node.Object);
            var arguments = node.Arguments.Select(Visit).ToList();
            var method = node.Method;
            if (method.IsGenericMethod)
            {
                var generic = method.GetGenericArguments().Select(Substitute).ToArray();
                method = method.GetGenericMethodDefinition().MakeGenericMethod(generic);
            }
            else if (target != null && target.Type != node.Object!.Type)
            {
                method = target.Type.GetMethod(method.Name, node.Method.GetParameters().Select(x => x.ParameterType).ToArray()) ?? method;
            }

            var parameters = method.GetParameters();
            for (var i = 0; i < arguments.Count; i++)
            {
                if (arguments[i].Type != parameters[i].ParameterType && !parameters[i].ParameterType.IsAssignableFrom(arguments[i].Type))
                    arguments[i] = Expression.Convert(arguments[i], parameters[i].ParameterType);
            }

            return Expression.Call(target, method, arguments);
        }

        protected override Expression VisitUnary(UnaryExpression node)
        {
            var operand = Visit(node.Operand);
            return node.NodeType switch
            {
                ExpressionType.Quote => Expression.Quote(operand),
                ExpressionType.Convert or ExpressionType.ConvertChecked or ExpressionType.TypeAs =>
                    operand.Type == Substitute(node.Type) && node.NodeType != ExpressionType.TypeAs
                        ? operand
                        : Expression.MakeUnary(node.NodeType, operand, Substitute(node.Type)),
                _ => node.Update(operand),
            };
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            var left = Visit(node.Left);
            var right = Visit(node.Right);
            if (left.Type != right.Type)
            {
                if (Nullable.GetUnderlyingType(left.Type) == right.Type || right is ConstantExpression)
                    right = Expression.Convert(right, left.Type);
                else
                    left = Expression.Convert(left, right.Type);
            }

            return Expression.MakeBinary(node.NodeType, left, right, node.IsLiftedToNull, null);
        }

        protected override Expression VisitTypeBinary(TypeBinaryExpression node) =>
            Expression.TypeIs(Visit(node.Expression), Substitute(node.TypeOperand));

        protected override Expression VisitConstant(ConstantExpression node) =>
            node.Type == Substitute(node.Type) ? node : Expression.Constant(node.Value, Substitute(node.Type));
    }

    private sealed class Replacer(ParameterExpression parameter, Expression replacement) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) => node == parameter ? replacement : node;
    }
}
