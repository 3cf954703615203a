namespace RALROVO.NotificationLibrary.Base.Condition.CustomValue
{
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.Data;
    using Microsoft.Extensions.Logging;
    using System;

    /// <summary>
    /// Base class for condition with access to one custom value and compare the value against a parameter.
    /// </summary>
    public abstract class ConditionCustomValueBase : ConditionWithoutInnerConditions
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private ILogger m_Logger;

        /// <summary>
        /// Performs comparison with value in parameter <paramref name="graphStateCtx"/>.
        /// </summary>
        /// <param name="graphStateCtx">Graph execution context used for comparison.</param>
        /// <returns>Result of the comparison. True for successful comp., false otherwise.</returns>
        protected abstract bool DoComparation(GraphStateCtx graphStateCtx);

        /// <summary>
        /// Name of the value in execution context. If the value exists it will be used.
        /// </summary>
        public string ValueName { get; set; }

        /// <summary>
        /// Id of the value in execution context. If ValueName is null and ValueId is not null then value will be found by id.
        /// </summary>
        public Guid? ValueId { get; set; }

        /// <summary>
        /// Leaves both ValueName and ValueId unset; one of them must be assigned before evaluation.
        /// </summary>
        public ConditionCustomValueBase()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="id">Unique id.</param>
        /// <param name="valueName">Name of the cust. value in graph exec. context.</param>
        /// <param name="enableChangeGraphCtxData">Flag which enable write the first true condition to the graph exec. context.</param>
        public ConditionCustomValueBase(Guid id, string valueName, bool enableChangeGraphCtxData) : base(id, enableChangeGraphCtxData)
        {
            this.ValueName = valueName;
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="id">Unique id.</param>
        /// <param name="valueId">Id of the cust. value in graph exec. context.</param>
        /// <param name="enableChangeGraphCtxData">Flag which enable write the first true condition to the graph exec. context.</param>
        public ConditionCustomValueBase(Guid id, Guid valueId, bool enableChangeGraphCtxData) : base(id, enableChangeGraphCtxData)
        {
            // Only ValueId is set here; ValueName stays null.
            this.ValueId = valueId;
        }

        /// <summary>
        /// Must run before evaluation, otherwise comparison errors are swallowed without being
        /// logged.
        /// </summary>
        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
            m_Logger = loggerFactory.CreateLogger(this.GetType());
        }

        /// <summary>
        /// Base for evaluating the condition on the context <paramref name="graphStateCtx"/>.
        /// </summary>
        /// <typeparam name="TResult">Result of the evaluation.</typeparam>
        /// <param name="graphStateCtx">Evaluation context.</param>
        /// <returns>Result of the evaluation.</returns>
        private TResult EvaluateBase<TResult>(GraphStateCtx graphStateCtx) where TResult : ConditionEvalResult, new()
        {
            // Result defaults to whatever the result type's parameterless constructor gives, then
            // is overwritten by the comparison.
            TResult ret = new TResult();

            try
            {
                ret.Result = DoComparation(graphStateCtx);

                // Erasing takes precedence over recording; the context is erased or changed
                // only when the comparison returned true.
                if (ret.Result && true == EraseGraphCtxData)
                {
                    graphStateCtx.EraseContext();
                }
                else if (ret.Result && true == EnableChangeGraphCtxData)
                {
                    graphStateCtx.AddOrReplaceContextFromCondition(this, null, GraphStateCtxItemsOperationType.DoNothing);
                }
            }
            catch (Exception ex)
            {
                // Any failure while comparing or updating the context counts as a false condition
                // instead of propagating.
                ret.Result = false;
                m_Logger?.LogError("ConditionCustomValueNumberBase of type " + this.GetType() + " - DoComparationWithValue error: " + ex);
            }

            return ret;
        }

        public override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
        {
            return EvaluateBase<ConditionEvalResult>(graphStateCtx);
        }

        public override ConditionWithOwnGraphCtxEvalResult EvaluateWithOwnGraphCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx ownGraphStateCtx)
        {
            var ret = EvaluateBase<ConditionWithOwnGraphCtxEvalResult>(ownGraphStateCtx);
            // Always reports Set to the caller, even when the comparison failed or the context was
            // erased.
            ret.OperationType = GraphStateCtxItemsOperationType.DoNothing;

            return ret;
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            Initialize(conditionEvalCtx, loggerFactory);
        }

        /// <summary>
        /// No condition-specific state is stored; the value name, id and threshold are not part of
        /// this string.
        /// </summary>
        public override string GetSerializedObjectForStore()
        {
            return string.Empty;
        }
    }
}
