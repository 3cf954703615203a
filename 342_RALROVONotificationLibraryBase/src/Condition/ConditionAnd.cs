/*
 * Evaluates a logical AND over child conditions with short-circuiting, while collecting the graph
 * contexts the evaluation produced. Nested AND/OR children are evaluated recursively with the same
 * context getter, and their collected pairs are merged in. Every other child gets a fresh context
 * from the getter and contributes one pair of context and operation type.
 */
namespace RALROVO.NotificationLibrary.Base.Condition
{
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.Data;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Op. AND of conditions.
    /// </summary>
    public class ConditionAnd : MultipleConditionBase
    {
        public ConditionAnd() : this(Guid.Empty, null, true)
        {
        }

        public ConditionAnd(Guid id, IEnumerable<ICondition> conditions, bool enableChangeGraphCtxData) : base(id, conditions, enableChangeGraphCtxData)
        {
        }

        public override ConditionWithOwnGraphStateCtxEvalResult EvaluateWithOwnGraphStateCtx(ConditionEvalCtx ctxEvalData, Func<GraphStateCtx> ownGraphStateCtxGetter)
        {
            // Starts true, so an empty condition list yields true. The first false child sets
            // false and stops the loop, so later children are neither evaluated nor recorded.
            // Example: children [true, false, true] record two contexts and return false.
            ConditionWithOwnGraphStateCtxEvalResult ret = new ConditionWithOwnGraphStateCtxEvalResult(true);

            foreach (ICondition cond in Conditions)
            {
                bool itemRes = false;
                // IsAssignableFrom on the runtime type sends any MultipleConditionBase subclass,
                // including ConditionAnd and ConditionOr, down the recursive path.
                if (typeof(MultipleConditionBase).IsAssignableFrom(cond.GetType()))
                {
                    // and, or tpy of condition
                    ConditionWithOwnGraphStateCtxEvalResult multiCondItemRes = ((MultipleConditionBase)cond).EvaluateWithOwnGraphStateCtx(ctxEvalData, ownGraphStateCtxGetter);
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

                if (false == itemRes)
                {
                    ret.Result = false;
                    break;
                }
            }

            return ret;
        }

        public override string GetConditionType()
        {
            return "and";
        }
    }
}
