/*
 * Evaluates a logical OR over child conditions with short-circuiting on the first true child,
 * gathering the graph contexts produced along the way. AND/OR children recurse with the shared
 * context getter, and their collected pairs are appended. Any other child draws a new context from
 * the getter and adds one pair of context and operation type.
 */
namespace RALROVO.NotificationLibrary.Base.Condition
{
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.Data;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Op. OR of conditions.
    /// </summary>
    public sealed class ConditionOr : MultipleConditionBase
    {
        public ConditionOr() : this(Guid.Empty, null, true)
        {
        }

        public ConditionOr(Guid id, IEnumerable<ICondition> conditions, bool enableChangeGraphCtxData) : base(id, conditions, enableChangeGraphCtxData)
        {
        }

        public override ConditionWithOwnGraphStateCtxEvalResult EvaluateWithOwnGraphStateCtx(ConditionEvalCtx ctxEvalData, Func<GraphStateCtx> ownGraphStateCtxGetter)
        {
            // Starts false, so an empty list yields false. Example: children [false, true, false]
            // record two contexts and return true; the third child is never evaluated.
            ConditionWithOwnGraphStateCtxEvalResult ret = new ConditionWithOwnGraphStateCtxEvalResult(false);

            foreach (ICondition cond in Conditions)
            {
                bool itemRes = false;
                if (typeof(MultipleConditionBase).IsAssignableFrom(cond.GetType()))
                {
                    // and, or tpy of condition
                    ConditionWithOwnGraphStateCtxEvalResult multiCondItemRes = ((MultipleConditionBase)cond).EvaluateWithOwnGraphStateCtx(ctxEvalData, ownGraphStateCtxGetter);
                    // A nested result's context list is merged only when it is non-null, while
                    // each direct single child adds exactly one entry.
                    if (null != multiCondItemRes.InternalOwnContext)
                    {
                        ret.InternalOwnContext.AddRange(multiCondItemRes.InternalOwnContext);
                    }
                    itemRes = multiCondItemRes.Result;
                }
                else
                {//Single many value condition
                    GraphStateCtx ctx = ownGraphStateCtxGetter();
                    ConditionWithOwnGraphCtxEvalResult singleCondItemRes = cond.EvaluateWithOwnGraphCtx(ctxEvalData, ctx);
                    ret.InternalOwnContext.Add(new Tuple<GraphStateCtx, GraphStateCtxItemsOperationType>(ctx, singleCondItemRes.OperationType));
                    itemRes = singleCondItemRes.Result;
                }

                if (true == itemRes)
                {
                    ret.Result = true;
                    break;
                }
            }

            return ret;
        }

        public override string GetConditionType()
        {
            return "or";
        }
    }
}
