/*
 * Gives composite conditions an isolated graph state for each evaluation. The sealed Evaluate
 * creates a fresh local context, lets the subclass evaluate into it, and merges it into the
 * caller's context only when the result is true, so state gathered by a false branch is dropped.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public abstract class ConditionBaseWithOwnGraphStateCtx : ConditionBase
    {
        public ConditionBaseWithOwnGraphStateCtx() : this(Guid.Empty)
        {
        }
        public ConditionBaseWithOwnGraphStateCtx(Guid id) : base(id)
        {
			m_GraphStateCtx_Local = new GraphStateCtx(null, null, null);
		}

		/// <summary>
		/// Replaced on every Evaluate call, so nothing carries over from one evaluation to the
		/// next.
		/// </summary>
		private GraphStateCtx m_GraphStateCtx_Local;

		public abstract ConditionEvalResult EvaluateWithOwnGraphStateCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx);

	    public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
	    {
			m_GraphStateCtx_Local = new GraphStateCtx(null, null, null);
			ConditionEvalResult res = EvaluateWithOwnGraphStateCtx(ctxEvalData, m_GraphStateCtx_Local);
		    if (res.Result)
		    {
			    // Merging only on success keeps the caller's context free of entries from subtrees
			    // that evaluated false.
			    graphStateCtx.MergeAnotherContext(this, m_GraphStateCtx_Local);
		    }
		    return res;
	    }
	}
}
