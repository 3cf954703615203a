using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Microsoft.Extensions.Logging;
using System;

namespace RALROVO.NotificationLibrary.Shared.Condition
{
    /// <summary>
    /// Simple condition
    /// </summary>
    public interface ICondition: IJsonType
    {
        /// <summary>
        /// Id of condition is unique in graph.
        /// </summary>
        Guid GetId();

        /// <summary>
        /// To determine C# type from string type in database
        /// </summary>
        string GetConditionType();
        /// <summary>
        /// Initialize is used for a fresh start. InitializeFromStore restores the state that
        /// GetSerializedObjectForStore saved.
        /// </summary>
        void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory);
        void InitializeFromStore(ConditionEvalCtx conditionEvalCtx,ILoggerFactory loggerFactory, string serializedObjectFromStore);
        /// <summary>
        /// The returned string must be accepted by InitializeFromStore.
        /// </summary>
        string GetSerializedObjectForStore();

        /// <summary>
        /// Each condition onows how to update Context and determine if it has true/false value
        /// On creation of object, constructor does not need to be called.
        /// </summary>
        ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx);
        /// <summary>
        /// Text form of the condition.
        /// </summary>
        string GetConditionAsString();

    }
}
