/*
 * Sends a push notification as one action of a graph. Validate checks the configured PushData.
 * ResolveTemplates fills a resolved copy with the title, the body and the recipient device
 * identifiers. Execute hands that resolved copy to the controller registered for "push", so
 * ResolveTemplates must have returned Ok before Execute runs.
 */
namespace RALROVO.NotificationLibrary.Base.Action
{
	using Data;
	using Domain2.ServerAccess;
	using Domain2.Shared.RemoteData;
	using Microsoft.Extensions.Logging;
	using Shared.Action;
	using Shared.Action.Acknowledge;
	using Shared.Condition;
	using Shared.CustomValue;
	using Shared.Data;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	/// <summary>
	/// Action Push
	/// </summary>
	public class ActionPush : ActionBase
	{
		/// <summary>
		/// Holds the output of ResolveTemplates for Execute; it stays null until Check first
		/// returns Ok, and each later Ok call replaces it.
		/// </summary>
		private ActionPushData m_PushDataResolved;

		#region Properties

		/// <summary>
		/// PushData
		/// </summary>
		public ActionPushData PushData { get; set; }

		#endregion

		#region Constructor methods

		/// <summary>
		/// ActionPush
		/// </summary>
		public ActionPush()
			: this(Guid.Empty, null)
		{
		}

		/// <summary>
		/// ActionPush
		/// </summary>
		public ActionPush(Guid id, ActionPushData pushData)
			: base(id)
		{
			PushData = pushData;
		}

		#endregion

		#region Public methods

		/// <inheritdoc />
		public override string GetActionType() => "push";

		/// <summary>
		/// ResolveTemplates
		/// </summary>
		public override async Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager)
		{
			m_Logger.LogTrace($"ActionPush START: ResolveTemplates:{PushData.ToTemplate}");
			// Only an Ok result from Check lets resolution go on; any other result is returned as
			// it is, with nothing resolved.
			var result = Check(graphStateCtx.ActionMessageResolver, graphStateCtx.GraphStateCtxCustomValues.GetCustomValuesBaseSet());
			if (result.ResultCodeType == ResultCodeType.Ok)
			{
				// Resolved values are written to the object returned by Copy; the templates in
				// PushData are only read here.
				m_PushDataResolved = PushData.Copy();
				// check message template reference
				CheckAndResolveMessageTemplateReference(m_PushDataResolved);

				// resolve message templates
				m_PushDataResolved.TitleTemplate = await ActionMessageResolverBase.ResolveBaseString(m_PushDataResolved.TitleTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, true, false);
				m_PushDataResolved.MessageTemplate = await ActionMessageResolverBase.ResolveBaseString(m_PushDataResolved.MessageTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, false, false);

				// Recipients are resolved through the Domain2 server with device info requested,
				// and ';' is passed as the separator, the same one the lambda below uses to join
				// identifiers.
				m_PushDataResolved.ToTemplate = await ActionMessageResolverBase.ResolveDs2String(domain2Client, domain2Credentials, m_PushDataResolved.ToTemplate, ';'.ToString(),
					new UserInfoFullForResolvingRequestParams() { IncludingDeviceInfo = true },
					(user) =>
					{
						// Each user maps to its enabled "scada" devices that have a non-empty
						// identifier: for A (enabled, scada), B (disabled) and C (enabled, scada)
						// the result is "A;C". A user with no device info gives null, while one
						// whose devices all fail the filter gives an empty string.
						if (user != null && user.DeviceInfo != null && user.DeviceInfo.Count > 0)
						{
							return string.Join(';'.ToString(),
								user.DeviceInfo
									.Where(d =>
										d.Enable == true &&
										! string.IsNullOrEmpty(d.DeviceIdentifier) &&
										d.Application == "scada")
									.Select(d => d.DeviceIdentifier));
						}
						return null;
					});
				// An empty recipient list throws instead of returning a failed Result, so the
				// caller gets an exception.
				if (string.IsNullOrEmpty(m_PushDataResolved.ToTemplate))
				{
					throw new Exception("Recipient's push was not resolved");
				}
			}

			// The null-conditional is needed because the resolved copy is still null when Check
			// failed on the first call.
			m_Logger.LogTrace($"ActionPUSH END: ResolveTemplates:{m_PushDataResolved?.ToTemplate}: {result.ToString()}");
			return result;
		}

		/// <summary>
		/// Execute
		/// </summary>
		public override async Task<Result> Execute(IActionControllerManager actionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx)
		{
			// The controller is looked up by the "push" action type and receives the resolved copy
			// rather than PushData.
			var result = await actionControllerManager
				.GetController<ActionPushData>(GetActionType())
				.SendMessage(m_PushDataResolved, graphId, conditionEvalContext, graphStateCtx);
			return result;
		}

		/// <summary>
		/// Validate
		/// </summary>
		public override bool Validate(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues, out string errorMessage)
		{
			string err = null;
			// Every check runs even after a failure, so all problems are gathered and joined with
			// "; " into one errorMessage.
			List<string> errMessages = new List<string>();
			bool success = true;

			if (!ValidateBase(PushData, out err))
			{
				errMessages.Add(err);
				success = false;
			};

			// Only ToTemplate and TitleTemplate are required; an empty MessageTemplate passes this
			// check.
			if (PushData == null ||
				string.IsNullOrEmpty(PushData.ToTemplate) ||
				string.IsNullOrEmpty(PushData.TitleTemplate))
			{
				errMessages.Add("ActionPush: PushData is not in correct format. These properties have not to be empty: ToTemplate, TitleTemplate");
				success = false;
			}
			if (PushData != null)
			{
				// errorMessage serves as scratch output for each resolver check and is overwritten
				// by the joined list at the end.
				if (!actionMessageResolver.ValidateMessageToResolve(PushData.ToTemplate, out errorMessage))
				{
					errMessages.Add("ActionPush: ToTemplate error: " + errorMessage);
					success = false;
				}
				if (!actionMessageResolver.ValidateMessageToResolve(PushData.MessageTemplate, out errorMessage))
				{
					errMessages.Add("ActionPush: BodyTemplate error: " + errorMessage);
					success = false;
				}
				if (!actionMessageResolver.ValidateMessageToResolve(PushData.TitleTemplate, out errorMessage))
				{
					errMessages.Add("ActionPush: TitleTemplate error: " + errorMessage);
					success = false;
				}
			}

			errorMessage = string.Join("; ", errMessages);
			return success;
		}

		#endregion
	}
}
