/*
 * Provides the shared plumbing for notification actions: an id, a logger, base validation of
 * message data, and resolution of a referenced message template into the data's own text. A
 * derived action must have Init called first, because CheckIsInit reports NotInitialized while the
 * logger is null. Check runs that test and then the derived Validate.
 * CheckAndResolveMessageTemplateReference reuses ValidateBase and, only when it passes, copies the
 * text looked up by reference id into MessageTemplate.
 */
namespace RALROVO.NotificationLibrary.Base.Action
{
    using RALROVO.Domain2.ServerAccess;
    using RALROVO.Domain2.Shared.RemoteData;
    using RALROVO.NotificationLibrary.Base.Action.Data;
    using RALROVO.NotificationLibrary.Base.Action.Service;
    using RALROVO.NotificationLibrary.Shared.Action;
    using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.CustomValue;
    using RALROVO.NotificationLibrary.Shared.Data;
    using RALROVO.NotificationLibrary.Shared.Data.Persistence;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Base class for the standard actions.
    /// </summary>
    public abstract class ActionBase : IAction, IJsonType, IDataWithId
    {
        /// <summary>
        /// Logger.
        /// </summary>
        protected ILogger m_Logger;

        /// <summary>
        /// Action execution time.
        /// </summary>
        protected DateTime? ExecutionTime { get; set; }

        /// <summary>
        /// Action id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Parameterless constructor gives the action Guid.Empty as its id; Id has a public setter,
        /// so it can still be assigned afterwards.
        /// </summary>
        public ActionBase() : this(Guid.Empty)
        {
        }

        public ActionBase(Guid id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Base validation of the data for all <see cref="ActionBase"/> implementations.
        /// </summary>
        /// <param name="data">Base data to validate. </param>
        /// <param name="errorMessage">Out parameter. String with validation error(s).</param>
        /// <returns>
        /// True if all data are valid.
        /// False otherwise.
        /// </returns>
        protected bool ValidateBase(ActionBaseData data, out string errorMessage)
        {
            // Collects every failing rule instead of stopping at the first one, so the caller gets
            // all problems at once, joined by "; ".
            List<string> errorMessages = new List<string>();

            bool isValid = true;

            // Validity is after + -, cannot be 0
            if (null == data || data.Validity <= TimeSpan.Zero)
            {
                errorMessages.Add("BaseData of message is not in correct format. Validity has not to be empty or less than zero.");
                isValid = false;
            }

            // A null data object is reported once by the check above and the template checks below
            // are skipped for it. With a reference set, the id must be non-empty and the template
            // manager must return non-empty text for it. Otherwise the inline MessageTemplate must
            // be non-empty.
            if (null != data && true == data.IsMessageTemplateReference)
            {
                if (data.MessageTemplateReferenceId == Guid.Empty)
                {
                    errorMessages.Add("Data has set IsMessageTemplateReference and MessageTemplateReferenceId = Guid.Empty");
                    isValid = false;
                }
                else if (string.IsNullOrEmpty(MessageTemplateManager.GetInstance().GetTmpleate(data.MessageTemplateReferenceId)))
                {
                    errorMessages.Add($"Template not found for referenceId={data.MessageTemplateReferenceId}");
                    isValid = false;
                }
            }
            else if (null != data && string.IsNullOrEmpty(data.MessageTemplate))
            {
                errorMessages.Add("Data has not set IsMessageTemplateReference and MessageTemplate is empty");
                isValid = false;
            }

            // With no errors string.Join yields an empty string, so errorMessage is never null on
            // return.
            errorMessage = string.Join("; ", errorMessages);

            return isValid;
        }

        /// <summary>
        /// Used for Action get type getter.
        /// </summary>
        /// <returns>Action type eg. mail, spontan, callList.</returns>
        public abstract string GetActionType();

        public abstract Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager);

        public abstract Task<Result> Execute(IActionControllerManager ActionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx);

        /// <summary>
        /// MemberwiseClone copies fields shallowly: the logger, Id and any reference-typed data of
        /// a derived class point to the same objects as in the original.
        /// </summary>
        public virtual IAction Copy()
        {
            return (IAction)this.MemberwiseClone();
        }

        public abstract bool Validate(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues, out string errorMessage);

        public void Init(ILoggerFactory loggerFactory)
        {
            // The logger category is ActionBase for every derived type, and setting it is the only
            // thing that makes CheckIsInit return Ok.
            m_Logger = loggerFactory.CreateLogger<ActionBase>();
        }

        public Guid GetId()
        {
            return this.Id;
        }

        public DateTime? GetExecutionTime()
        {
            return this.ExecutionTime;
        }

        protected Result CheckIsInit()
        {
            return new Result(null == m_Logger ? ResultCodeType.NotInitialized : ResultCodeType.Ok);
        }

        protected Result Check(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues)
        {
            Result initRes = CheckIsInit();
            if (ResultCodeType.Ok != initRes.ResultCodeType)
            {
                return initRes;
            }

            // Validate is the derived class's override; its joined error text becomes the message
            // of the Validation result.
            if (!Validate(actionMessageResolver, customValues, out string validateRes))
            {
                return new Result(ResultCodeType.Validation, validateRes);
            }

            return new Result(ResultCodeType.Ok);
        }

        protected void CheckAndResolveMessageTemplateReference(ActionBaseData data)
        {
            string validateRes = null;
            // On invalid data this only logs, when a logger exists, and leaves data untouched, so
            // the caller continues with whatever template text it already had.
            if (!ValidateBase(data, out validateRes))
            {
                m_Logger?.LogError($"CheckAndResolveMessageTemplateReference validate error: {validateRes}");
                return;
            }

            if (true == data.IsMessageTemplateReference)
            {
                // Replaces the inline text with the referenced template;
                // IsMessageTemplateReference stays set on the data.
                string templ = MessageTemplateManager.GetInstance().GetTmpleate(data.MessageTemplateReferenceId);
                data.MessageTemplate = templ;
            }
        }
    }
}
