/*
 * Inverts a single child condition, which is evaluated into the local graph state supplied by the
 * sealed base Evaluate.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;

namespace RALROVO.NotificationLibrary.Base.Condition
{
	public sealed  class ConditionNot : SingleConditionBase
	{
		public ConditionNot() : this(Guid.Empty, null)
		{
		}

		public ConditionNot(Guid id, ICondition condition) : base(id, condition)
		{
		}

		public override ConditionEvalResult EvaluateWithOwnGraphStateCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
		{
			// The child's local state is merged into the caller's context when this result is
			// true, which is exactly when the child evaluated false.
			return new ConditionEvalResult(!Condition.Evaluate(ctxEvalData, graphStateCtx).Result);
		}

		public override string GetConditionType()
	    {
		    return "not";
	    }
	}
}
