/*
 * Combines child conditions with logical OR, evaluating them into one local graph state that is
 * merged upward only when the OR holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;

namespace RALROVO.NotificationLibrary.Base.Condition
{
	public sealed class ConditionOr : MultipleConditionBase
	{
		public ConditionOr() : this(Guid.Empty, null)
		{
		}

		public ConditionOr(Guid id, IEnumerable<ICondition> conditions) : base(id, conditions)
		{
		}

		public override ConditionEvalResult EvaluateWithOwnGraphStateCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
		{
			// Where followed by Count runs through the whole sequence, so every child is evaluated
			// even after one is true. With no children the result is false.
			return new ConditionEvalResult(Conditions.Select(c => c.Evaluate(ctxEvalData, graphStateCtx))
				.Where(r => r.Result)
				.Count() > 0);
		}
		public override string GetConditionType()
		{
			return "or";
		}
	}
}
