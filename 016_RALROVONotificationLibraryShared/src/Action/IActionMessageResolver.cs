using RALROVO.NotificationLibrary.Shared.Condition;
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Shared.Action
{
    /// <summary>
    /// Resolver for $LOOP() method in message.
    /// Each action resolves $LOOP() in method ResolveMessageTemplates.
    /// It requires independent IActionMessageResolver instance for each message. No need implement method Copy().
    /// Classess, that implement IActionMessageResolver are stateful. They should distinguish edit and runtime mode. Method Copy() is not implemented,
    /// because classess with IActionMessageResolver are heavy and are not copied
    /// </summary>
    public interface IActionMessageResolver
    {
        /// <summary>
        /// Returns tranlation for each item in itemsInLoop. translating is created only for items $RAW(xxx)
        /// Method GetResolvedSentTemplate_BeforeLoopEach must be called before any other method of IActionMessageResolver.
        /// </summary>
        Dictionary<string, string> BeforeLoopStart(ConditionEvalCtx evalCtxData, IEnumerable<string> itemsInLoop);
        /// <summary>
        /// Method GetResolvedSentTemplate_AfterLoopFInish must be called after any other method of IActionMessageResolver.
        /// 
        /// Mehtod is not needed to be called twice, two controllers, etc.. Resolver is created for very message.
        /// </summary>
        void AfterLoopFinish();

        /// <summary>
        /// Resolves the message for one data item of the context.
        /// </summary>
        string ResolveEvalCtxDataItem(string messageToResolve, ConditionEvalCtx evalCtxData, string itemIdToResolve);
        /// <summary>
        /// Key of the context data entry that this resolver reads.
        /// </summary>
        string GetConditionEvalCtxDataKey();
        /// <summary>
        /// Used by IAction.Validate to check the template before any sending.
        /// </summary>
        bool ValidateMessageToResolve(string messageToResolveToValidate, out string errorText);
    }
}
