/*
 * Sends an SMS as one action of a graph. Validate checks the configured SmsData. ResolveTemplates
 * fills a resolved copy with the message text and the recipient phone numbers. Execute passes that
 * copy to the controller registered for "sms", so ResolveTemplates must finish with an Ok result
 * first.
 */
namespace RALROVO.NotificationLibrary.Base.Action
{
	using Data;
	using Domain2.ServerAccess;
	using Domain2.Shared.DataModel;
	using Domain2.Shared.RemoteData;
	using Microsoft.Extensions.Logging;
	using Shared.Action;
	using Shared.Action.Acknowledge;
	using Shared.Condition;
	using Shared.CustomValue;
	using Shared.Data;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	/// <summary>
	/// Action Sms
	/// </summary>
	public class ActionSms : ActionBase
	{
		/// <summary>
		/// Resolved copy read by Execute; null until Check first returns Ok, and replaced on each
		/// later Ok call.
		/// </summary>
		private ActionSmsData m_SmsDataResolved;

		#region Properties

		/// <summary>
		/// SmsData
		/// </summary>
		public ActionSmsData SmsData { get; set; }

		#endregion

		#region Constructor methods

		/// <summary>
		/// ActionSms
		/// </summary>
		public ActionSms()
			: this(Guid.Empty, null)
		{
		}

		/// <summary>
		/// ActionSms
		/// </summary>
		public ActionSms(Guid id, ActionSmsData smsData)
			: base(id)
		{
			SmsData = smsData;
		}

		#endregion

		#region Public methods

		/// <inheritdoc />
		public override string GetActionType() => "sms";

		/// <summary>
		/// ResolveTemplates
		/// </summary>
		public override async Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager)
		{
			m_Logger.LogTrace($"ActionSms START: ResolveTemplates:{SmsData.PhoneNumberTemplate}");
			// Any result other than Ok is returned unchanged and skips all resolution.
			var result = Check(graphStateCtx.ActionMessageResolver, graphStateCtx.GraphStateCtxCustomValues.GetCustomValuesBaseSet());
			if (result.ResultCodeType == ResultCodeType.Ok)
			{
				// Resolved values go into the object returned by Copy; SmsData itself is only
				// read.
				m_SmsDataResolved = SmsData.Copy();
				// check message template reference
				CheckAndResolveMessageTemplateReference(m_SmsDataResolved);
				// resolve message templates
				m_SmsDataResolved.MessageTemplate = await ActionMessageResolverBase.ResolveBaseString(m_SmsDataResolved.MessageTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, false, false);
				// The text is resolved and checked before the recipients, so an empty message
				// throws before the Domain2 server is asked for phone numbers.
				if (string.IsNullOrEmpty(m_SmsDataResolved.MessageTemplate))
				{
					throw new Exception("Message was not resolved");
				}
				// resolve recipients
				m_SmsDataResolved.PhoneNumberTemplate = await ActionMessageResolverBase.ResolveDs2String(domain2Client, domain2Credentials, m_SmsDataResolved.PhoneNumberTemplate, ';'.ToString(),
					(UserInfoBase user) => user?.UserInfoDetail?.Phone);
				// Throwing here means ResolveTemplates never returns Ok with an empty recipient
				// list.
				if (string.IsNullOrEmpty(m_SmsDataResolved.PhoneNumberTemplate))
				{
					throw new Exception("Recipient's phone number was not resolved");
				}
			}

			// The null-conditional covers the case where Check failed and no copy was made.
			m_Logger.LogTrace($"ActionSms END: ResolveTemplates:{m_SmsDataResolved?.PhoneNumberTemplate}: {result.ToString()}");
			return result;
		}

		/// <summary>
		/// Execute
		/// </summary>
		public override async Task<Result> Execute(IActionControllerManager actionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx)
		{
			// The controller is looked up by the "sms" type and gets the resolved copy, not
			// SmsData.
			var result = await actionControllerManager
					.GetController<ActionSmsData>(GetActionType())
					.SendMessage(m_SmsDataResolved, graphId, conditionEvalContext, graphStateCtx);
			return result;
		}

		/// <summary>
		/// Validate
		/// </summary>
		public override bool Validate(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues, out string errorMessage)
		{
			string err = null;
			// All checks run after a failure too; their messages are joined with "; " into
			// errorMessage.
			List<string> errMessages = new List<string>();
			bool success = true;

			if (!ValidateBase(SmsData, out err))
			{
				errMessages.Add(err);
				success = false;
			}
			;

			// Only PhoneNumberTemplate is required; an empty MessageTemplate passes here, although
			// ResolveTemplates throws when the resolved message is empty.
			if (SmsData == null ||
				string.IsNullOrEmpty(SmsData.PhoneNumberTemplate))
			{
				errMessages.Add("ActionSms: SmsData is not in correct format. These properties have not to be empty: PhoneNumberTemplate.");
				success = false;
			}
			if (SmsData != null)
			{
				// errorMessage is scratch output for each resolver check and is overwritten by the
				// joined list at the end.
				if (!actionMessageResolver.ValidateMessageToResolve(SmsData.PhoneNumberTemplate, out errorMessage))
				{
					errMessages.Add("ActionSms: PhoneNumberTemplate error: " + errorMessage);
					success = false;
				}
				if (!actionMessageResolver.ValidateMessageToResolve(SmsData.MessageTemplate, out errorMessage))
				{
					errMessages.Add("ActionSms: TextTemplate error: " + errorMessage);
					success = false;
				}
			}

			errorMessage = string.Join("; ", errMessages);
			return success;
		}

		#endregion
	}
}
