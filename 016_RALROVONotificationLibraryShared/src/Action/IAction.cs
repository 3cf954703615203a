using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Shared.Action
{
    /// <summary>
    /// Interface INotification is marker of notification type classes. Type of notification are separated by generic type in controllers IConditionController.
    /// </summary>
    public interface IAction: IJsonType
    {
        /// <summary>
        /// Called by Actions.Execute before every run, so it must tolerate repeated calls.
        /// </summary>
        void Init(ILoggerFactory loggerFactory);
        /// <summary>
        /// To determine C# type from string type in database
        /// </summary>
        string GetActionType();
        /// <summary>
        /// Used in validation error messages to identify the action.
        /// </summary>
        Guid GetId();
        /// <summary>
        /// Scheduled sending time. Default is null It is like controlling when to send email.
        /// </summary>
        DateTime? GetExecutionTime();

        /// <summary>
        /// Resolve all templates.
        /// Resolvers messages in AckMessageCode and resolve all templates $SENT(xxx) with tempplate.
        /// </summary>
        Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials,ConditionEvalCtx conditionEvalContext,GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager);
        /// <summary>
        /// Sends notification according to notirication content. Calls IConditionController
        /// </summary>
        Task<Result> Execute(IActionControllerManager ActionControllerManager, ConditionEvalCtx conditionEvalContext,Guid graphId, GraphStateCtx graphStateCtx);
        /// <summary>
        /// Geenrate string in format for audit
        /// </summary>
        string GetActionAsString();

        /// <summary>
        /// Can not be called before Resolve tempaltes were called.
        /// </summary>
        bool Validate(IActionMessageResolver actionMessageResolver, out string errorMessage);
        /// <summary>
        /// Must return an independent copy, because Actions.Copy relies on it to avoid sharing
        /// state with prototypes.
        /// </summary>
        IAction Copy();
    }
}
