/*
 * Combines child conditions with logical AND. The inherited Evaluate gives this class a fresh
 * local graph state, and the result is true only when every child evaluates true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;

namespace RALROVO.NotificationLibrary.Base.Condition
{
	public class ConditionAnd : MultipleConditionBase
	{
		public ConditionAnd() : this(Guid.Empty, null)
		{
		}

		public ConditionAnd(Guid id, IEnumerable<ICondition> conditions) : base(id, conditions)
		{
		}

		public override ConditionEvalResult EvaluateWithOwnGraphStateCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
		{
			// All stops at the first false child, so later children are not evaluated. With no
			// children the result is true.
			return new ConditionEvalResult(Conditions.Select(c => c.Evaluate(ctxEvalData, graphStateCtx))
				.All(r => r.Result));
		}

		public override string GetConditionType()
	    {
		    return "and";
	    }
	}
}
