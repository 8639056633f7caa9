using System;
using System.Linq.Expressions;
using Core.Filtering;
using Predictor.Models.Hardware;

namespace Predictor.Services.Constraints
{
    /// <summary>
    /// An implementation of <see cref="IHardwareDefinitionConstraintModifier" /> that removes/modifies the
    /// Platform property key on Hardware Definition Constraints.
    /// </summary>
    public class ExpressionReplaceHardwareDefinitionPlatform : ConstraintModifier, IHardwareDefinitionConstraintModifier
    {
        /// <see cref="ConstraintModifier.VisitBinary" />
        protected override Expression VisitBinary(BinaryExpression node)
        {
            // Only the left operand is inspected, so a filter written as constant == member is
            // left unchanged.
            var memberExpression = GetMemberExpression(node.Left);

            if (node.NodeType == ExpressionType.Equal &&
                memberExpression != null &&
                node.Right.NodeType == ExpressionType.Constant)
            {
                var constantExpression = (ConstantExpression)node.Right;
                var constantValue = constantExpression.Value is int
                    ? Enum.ToObject(typeof(PlatformType), constantExpression.Value)
                    : constantExpression.Value;

                // Two types of handling:
                // - "All" is not a real platform; add an OR where the Constant is
                //   "All" or the value equals "All"
                // - On release of Azure, Amazon still had their own platform, so
                //   we need to respect the "AND" to keep definitions that are strictly
                //   "Amazon" or "Azure", making sure that this modifier only applies
                //   when the Expression is not actually an equality with "Amazon" OR "Azure".
                if (typeof(HardwareDefinition).IsAssignableFrom(memberExpression.Member.DeclaringType) &&
                    memberExpression.Member.MemberType == System.Reflection.MemberTypes.Property &&
                    ((System.Reflection.PropertyInfo)memberExpression.Member).PropertyType == typeof(PlatformType) &&
                    memberExpression.Member.Name == nameof(HardwareDefinition.Platform) &&

                    !constantValue.Equals(PlatformType.All) &&
                    !constantValue.Equals(PlatformType.Amazon) &&
                    !constantValue.Equals(PlatformType.Azure))
                {
                    // This turns Platform == X into (Platform == X) || ((int)Platform == 0). The
                    // new operands go through Visit so that other overrides of this visitor still
                    // apply to them.
                    var orExpression = base.VisitBinary(node);
                    var rightExpression = Expression.Equal(
                        Visit(Expression.Convert(memberExpression, typeof(Int32))),
                        Visit(Expression.Constant(0)));
                    return Expression.OrElse(orExpression, rightExpression);
                }
            }
            return base.VisitBinary(node);
        }

        /// <summary>
        /// Accepts a bare member access, or one wrapped in a single Convert node such as
        /// (int)x.Platform. Any other shape returns null and the node is left alone.
        /// </summary>
        protected MemberExpression GetMemberExpression(Expression expression)
        {
            if (expression.NodeType == ExpressionType.MemberAccess)
            {
                return (MemberExpression)expression;
            }
            if (expression.NodeType == ExpressionType.Convert)
            {
                var unaryExpression = (UnaryExpression)expression;
                if (unaryExpression.Operand.NodeType == ExpressionType.MemberAccess)
                {
                    return (MemberExpression)unaryExpression.Operand;
                }
            }
            return null;
        }
    }
}
