using System.Linq.Expressions;
using Antlr4.Runtime.Misc;

namespace Core.Filter.Generated
{
	using IToken = Antlr4.Runtime.IToken;

	/// <summary>
	/// This class provides an empty implementation of <see cref="IFilterVisitor{Result}"/>, which can be extended to create a visitor which only needs to handle a subset of the available methods.
	/// </summary>
	/// <typeparam name="Result">The return type of the visit operation.</typeparam>
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.12.0")]
[System.Diagnostics.DebuggerNonUserCode]
	[System.CLSCompliant(false)]
	public class FilterBaseVisitor<Result> : Antlr4.Runtime.Tree.AbstractParseTreeVisitor<Result>, IFilterVisitor<Result> {
		/// <summary>
		/// Visit a parse tree produced by <see cref="FilterParser.parse"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitParse([NotNull] FilterParser.ParseContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by the <c>NotParenExpression</c>
		/// labeled alternative in <see cref="FilterParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitNotParenExpression([NotNull] FilterParser.NotParenExpressionContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by the <c>NotBooleanProperty</c>
		/// labeled alternative in <see cref="FilterParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitNotBooleanProperty([NotNull] FilterParser.NotBooleanPropertyContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by the <c>BinaryExpression</c>
		/// labeled alternative in <see cref="FilterParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitBinaryExpression([NotNull] FilterParser.BinaryExpressionContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by the <c>Comparison</c>
		/// labeled alternative in <see cref="FilterParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitComparison([NotNull] FilterParser.ComparisonContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by the <c>BooleanProperty</c>
		/// labeled alternative in <see cref="FilterParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitBooleanProperty([NotNull] FilterParser.BooleanPropertyContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by the <c>ParenExpression</c>
		/// labeled alternative in <see cref="FilterParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitParenExpression([NotNull] FilterParser.ParenExpressionContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by the <c>PropertyComparison</c>
		/// labeled alternative in <see cref="FilterParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitPropertyComparison([NotNull] FilterParser.PropertyComparisonContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by <see cref="FilterParser.value"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitValue([NotNull] FilterParser.ValueContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by <see cref="FilterParser.property"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitProperty([NotNull] FilterParser.PropertyContext context) {
			return VisitChildren(context);
		}
	}
} // namespace Core.Filter.Generated
