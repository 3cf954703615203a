/*
 * A condition that always evaluates to true and holds no inner conditions or state. Initialize
 * does nothing, InitializeFromStore ignores the stored text and just calls it, and the value
 * stored for it is an empty string.
 */
namespace RALROVO.NotificationLibrary.Base.Condition
{
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.Data;
    using Microsoft.Extensions.Logging;
    using System;

    /// <summary>
    /// Condition returning always true.
    /// </summary>
    public sealed class ConditionTrue : ConditionWithoutInnerConditions
    {
        public ConditionTrue() : this(Guid.Empty, true)
        {
        }


        public ConditionTrue(Guid id, bool enableChangeGraphCtxData) : base(id, enableChangeGraphCtxData)
        {
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
        }

        /// <summary>
        /// Ignores both contexts, and this override never writes to graphStateCtx, whatever
        /// enableChangeGraphCtxData was set to.
        /// </summary>
        public override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
        {
            return new ConditionEvalResult(true);
        }

        public override string GetConditionType()
        {
            return "True";
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            // The serialized text is unused because there is nothing to restore, which matches the
            // empty string returned by GetSerializedObjectForStore.
            Initialize(conditionEvalCtx, loggerFactory);
        }

        public override string GetSerializedObjectForStore()
        {
            return string.Empty;
        }
    }
}
