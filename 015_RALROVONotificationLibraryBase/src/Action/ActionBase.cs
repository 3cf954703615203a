/*
 * Provides the shared base for notification actions: it holds the action id, a logger set by Init,
 * and an execution time that subclasses may set and callers read through GetExecutionTime.
 * Subclasses implement Validate, ResolveTemplates and Execute. ResolveTemplates goes through
 * Check, which reports NotInit until Init has run and then calls the subclass Validate.
 * ValidateBase checks the template settings common to all action data.
 * CheckAndResolveMessageTemplateReference swaps a template reference for the stored template text
 * before placeholders are resolved.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Base.Action.Service;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Action
{
    public abstract class ActionBase: IAction, IJsonType
    {
        /// <summary>
        /// Leaves Id as Guid.Empty; Id has a public setter, so it can be assigned afterwards.
        /// </summary>
        public ActionBase() : this(Guid.Empty) {}

        public ActionBase(Guid id)
        {
            Id = id;
        }

        /// <summary>
        /// Without this call m_Logger stays null and CheckIsInit returns NotInit. The logger
        /// category is ActionBase even for subclasses.
        /// </summary>
        public void Init(ILoggerFactory loggerFactory)
        {
            m_Logger = loggerFactory.CreateLogger<ActionBase>();
        }

        public Guid GetId()
        {
            return Id;
        }

        public DateTime? GetExecutionTime()
        {
            return ExecutionTime;
        }

        /// <summary>
        /// Collects every problem rather than stopping at the first, and joins them with "; ". Only
        /// a null data object ends the check early, because the template checks below read its
        /// members. An unset Validity (TimeSpan.MinValue) is reported, but checking continues.
        /// </summary>
        protected bool ValidateBase(ActionBaseData data, out string errorMessage)
        {
            var errMsgs = new List<string>();

            var result = true;

            if (data == null || data.Validity == TimeSpan.MinValue)
            {
                errMsgs.Add($"BaseData of message is not in correct format. Validity has not to be empty.");
                result = false;
                if (data == null)
                {
                    errorMessage = string.Join("; ", errMsgs);
                    return result;
                }
            }

            // One template source must be usable. With the reference flag set, the id must be
            // non-empty and MessageTemplateManager must return non-empty text for it. Without the
            // flag, the inline MessageTemplate must be non-empty.
            if (data.IsMessageTemplateReference)
            {
                if (data.MessageTemplateReferenceId == Guid.Empty)
                {
                    errMsgs.Add($"Data has set IsMessageTemplateReference and MessageTemplateReferenceId = Guid.Empty");
                    result = false;
                }
                else if (string.IsNullOrEmpty(MessageTemplateManager.GetInstance().GetTmpleate(data.MessageTemplateReferenceId)))
                {
                    errMsgs.Add($"Template not found for referenceId={data.MessageTemplateReferenceId}");
                    result = false;
                }
            }
            else if (string.IsNullOrEmpty(data.MessageTemplate))
            {
                errMsgs.Add($"Data has not set IsMessageTemplateReference and MessageTemplate is emty");
                result = false;
            }

            errorMessage = string.Join("; ", errMsgs);

            return result;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the data objects, any resolved copy and
        /// the logger with the original.
        /// </summary>
        public virtual IAction Copy()
        {
            return (IAction)this.MemberwiseClone();
        }

        public abstract string GetActionType();

        /// <summary>
        /// Produces the action type followed by the id in parentheses, for log and diagnostic text.
        /// </summary>
        public string GetActionAsString()
        {
            return $"{GetActionType().ToString()}({GetId().ToString()})";
        }
        public Guid Id { get; set; }

        public abstract Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager);

        public abstract Task<Result> Execute(IActionControllerManager ActionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx);

        public abstract bool Validate(IActionMessageResolver actionMessageResolver, out string errorMessage);

        protected DateTime? ExecutionTime { get; set; }
        protected ILogger m_Logger;

        protected Result CheckIsInit()
        {
            return new Result(m_Logger == null ? ResultCodeType.NotInit : ResultCodeType.Ok);
        }
        /// <summary>
        /// Validation runs only after the init check passes. A Validate failure becomes
        /// IncorrectContent carrying the joined error text.
        /// </summary>
        protected Result Check(IActionMessageResolver actionMessageResolver)
        {
            Result result = CheckIsInit();
            if(result.ResultCodeType != ResultCodeType.Ok)
            {   
                return result;
            }  

            string validateErrorMessage;
            if(!Validate(actionMessageResolver, out validateErrorMessage))
            {
                return new Result(ResultCodeType.IncorrectContent, validateErrorMessage);
            }

            return new Result(ResultCodeType.Ok);

        }

        /// <summary>
        /// Changes the given data in place: a referenced template's text replaces MessageTemplate,
        /// so later placeholder resolution works on the real text. If validation fails, it only
        /// logs and leaves the data as it was, and the shown callers go on resolving it anyway.
        /// </summary>
        protected void CheckAndResolveMessageTemplateReference(ActionBaseData data)
        {
            string errorMessage = null;
            if (!ValidateBase(data, out errorMessage))
            {
                m_Logger?.LogError($"CheckAndResolveMessageTemplateReference validate error: {errorMessage}");
                return;
            }

            if (data.IsMessageTemplateReference)
            {
                var msgTemplate = MessageTemplateManager.GetInstance().GetTmpleate(data.MessageTemplateReferenceId);
                data.MessageTemplate = msgTemplate;
            }
        }
    }
}
