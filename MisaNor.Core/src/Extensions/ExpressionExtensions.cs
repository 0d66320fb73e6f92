/*
 * Joins two predicate lambdas into one that downstream code can still use as a single expression
 * tree. SwapVisitor rewrites the left body so it uses the right lambda's parameter. For example, x
 * => x.A > 1 and y => y.B < 5 become y => y.A > 1 && y.B < 5.
 */
using System;
using System.Linq.Expressions;

namespace MisaNor.Core.Extensions
{
	public class SwapVisitor : ExpressionVisitor
	{
		readonly Expression from;
		readonly Expression to;

		public SwapVisitor(Expression from, Expression to)
		{
			this.from = from;
			this.to = to;
		}

		public override Expression Visit(Expression node)
		{
			// Matching is by reference, so only the exact parameter object is swapped.
			return node == from ? to : base.Visit(node);
		}
	}

	public static class ExpressionExtensions
	{
		public static Expression<Func<T, bool>> CombineAnd<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
		{
			// A null right side returns left unchanged. A null left would throw on its Parameters.
			if (right == null)
				return left;

			var leftBody = new SwapVisitor(left.Parameters[0], right.Parameters[0]).Visit(left.Body);
			var expression = Expression.AndAlso(leftBody, right.Body);

			return Expression.Lambda<Func<T, bool>>(
				expression,
				right.Parameters
			);
		}

		public static Expression<Func<T, bool>> CombineOr<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
		{
			if (right == null)
				return left;

			var leftBody = new SwapVisitor(left.Parameters[0], right.Parameters[0]).Visit(left.Body);
			var expression = Expression.OrElse(leftBody, right.Body);

			return Expression.Lambda<Func<T, bool>>(
				expression,
				right.Parameters
			);
		}
	}
}
