/*
 * Inverts the result of one wrapped condition while keeping that condition's operation type. Both
 * evaluation paths call the inner EvaluateWithOwnGraphCtx. The state-context path first draws a
 * fresh context from the getter and returns it with the operation type as its single collected
 * pair.
 */
namespace RALROVO.NotificationLibrary.Base.Condition
{
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.Data;
    using System;

    /// <summary>
    /// An op. NOT of condition.
    /// </summary>
    public sealed class ConditionNot : SingleConditionBase
    {
        public ConditionNot() : this(Guid.Empty, null, true)
        {
        }

        public ConditionNot(Guid id, ICondition condition, bool enableChangeGraphCtxData) : base(id, condition, enableChangeGraphCtxData)
        {
        }

        public override ConditionWithOwnGraphCtxEvalResult EvaluateWithOwnGraphCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx ownGraphStateCtx)
        {
            ConditionWithOwnGraphCtxEvalResult evalRes = Condition.EvaluateWithOwnGraphCtx(ctxEvalData, ownGraphStateCtx);
            // The inner result object is changed in place and returned, so its OperationType
            // passes through unchanged.
            evalRes.Result = !evalRes.Result;

            return evalRes;
        }

        public override ConditionWithOwnGraphStateCtxEvalResult EvaluateWithOwnGraphStateCtx(ConditionEvalCtx ctxEvalData, Func<GraphStateCtx> ownGraphStateCtxGetter)
        {
            // get new graph ctx
            GraphStateCtx ctx = ownGraphStateCtxGetter();

            // Even an AND/OR inner condition is evaluated here through EvaluateWithOwnGraphCtx
            // with one context, not through the recursive collecting path that ConditionAnd and
            // ConditionOr use.
            ConditionWithOwnGraphCtxEvalResult evalRes = Condition.EvaluateWithOwnGraphCtx(ctxEvalData, ctx);
            ConditionWithOwnGraphStateCtxEvalResult notEvalRes = new ConditionWithOwnGraphStateCtxEvalResult(!evalRes.Result);
            notEvalRes.InternalOwnContext.Add(new Tuple<GraphStateCtx, GraphStateCtxItemsOperationType>(ctx, evalRes.OperationType));

            return notEvalRes;
        }

        public override string GetConditionType()
        {
            return "not";
        }
    }
}
