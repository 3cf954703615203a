/*
 * Resolves a lambda selector such as x => x.Address.City into its member expression and the
 * PropertyInfo objects it touches, for code that needs property metadata from strongly typed
 * selectors.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace RALROVO.Service.Server.General
{
	public static class APILambdaHelper
	{
		public static MemberExpression GetMemberExpression<T, TValue>(Expression<Func<T, TValue>> memberSelector)
		{
			Expression bodyExp = memberSelector;
			if (bodyExp is LambdaExpression lambda)
			{
				bodyExp = lambda.Body;
			}
			// Convert nodes appear when a value-type member is boxed, as in x => (object)x.Id. A
			// conversion over something other than a member yields null, and any other body shape,
			// such as a method call, throws.
			switch (bodyExp.NodeType)
			{
				case ExpressionType.Convert:
				case ExpressionType.ConvertChecked:
					var ue = bodyExp as UnaryExpression;
					return ue?.Operand as MemberExpression;
				case ExpressionType.MemberAccess:
					return bodyExp as MemberExpression;
			}

			throw new ArgumentException("Selector must select a direct member of object.");
		}

		public static PropertyInfo GetDirectPropertyInfo<T, TValue>(Expression<Func<T, TValue>> propertySelector)
		{
			var member = GetMemberExpression(propertySelector);
			// Selecting a field rather than a property makes this cast throw InvalidCastException.
			return (PropertyInfo) member.Member;
		}

		public static List<PropertyInfo> GetPropertyInfoChain<T, TValue>(Expression<Func<T, TValue>> propertySelector)
		{
			var member = GetMemberExpression(propertySelector);
			var result = new List<PropertyInfo>();
			while (member != null)
			{
				// The walk runs from the outermost member inward, so inserting at the front gives
				// root-first order. For example, x => x.Address.City yields [Address, City].
				result.Insert(0, (PropertyInfo)member.Member);

				// The loop ends when the inner expression is the lambda parameter rather than
				// another member access.
				member = member.Expression as MemberExpression;
			}
			return result;
		}
	}
}
