/*
 * Runs driver commissioning commands through a multi-page prev/next dialog, and turns driver error
 * codes into localized messages. Both public entry points supply either one simple task or a
 * caller stage factory, and both feed one private builder. The builder checks its input, stores
 * the simple task on the shared result object and returns the promise from the shown dialog. Its
 * stage callback picks the next page from the type of the previous one: first the commissioning
 * page, then an endpoint page for TCP or UDP channels, then the command page, then any caller
 * stages, and last a final page. Every page gets the same resultVar instance, so pages exchange
 * data through it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class CommandImplCommon
	{
		/// <summary>
		/// The factory gets null as prev for its first stage, not the command page, and it gets the
		/// shared result. Returning null ends the caller's stages and leads to the final page.
		/// </summary>
		public delegate PrevNextDialogLogicStage<DriverCommandCommissioningResult> StageFactory
		(IDialogLogic<DriverCommandCommissioningResult> prev, DriverCommandCommissioningResult result);

		public static PromiseContext<DriverCommandCommissioningResult>
		ExecuteSimpleCommissioningAsync(string dialogTitle, DriverCommandCommissioningResult resultVar,
			Func<DriverCommandCommissioningResult, Task> simpleTask)
		{
			return ExecuteCommissioningCommandImplAsync(dialogTitle, resultVar, null, simpleTask);
		}

		public static PromiseContext<DriverCommandCommissioningResult>
		ExecuteAdvancedCommissioningAsync(string dialogTitle, DriverCommandCommissioningResult resultVar,
			StageFactory stagesFactory)
		{
			return ExecuteCommissioningCommandImplAsync(dialogTitle, resultVar, stagesFactory, null);
		}

		[Obsolete]
		public static async Task
		ExecuteCommissioningCommandAsync(string dialogTitle, DriverCommandCommissioningResult resultVar,
			StageFactory stagesFactory, Func<DriverCommandCommissioningResult, Task> simpleTask,
			Func<DriverCommandCommissioningResult, Task> onResult)
		{
			// The awaited value is cast back to the result type before it goes to onResult, which
			// is skipped when null.
			var result = await ExecuteCommissioningCommandImplAsync(dialogTitle, resultVar, stagesFactory, simpleTask);
			if (onResult != null)
				await onResult((DriverCommandCommissioningResult)result);
		}

		private static PromiseContext<DriverCommandCommissioningResult> ExecuteCommissioningCommandImplAsync
		(string dialogTitle, DriverCommandCommissioningResult resultVar, StageFactory stagesFactory,
			Func<DriverCommandCommissioningResult, Task> simpleTask)
		{
			// The two modes exclude each other; passing neither one still passes this check.
			if (stagesFactory != null && simpleTask != null)
				throw new ArgumentException("StagesFactory and SimpleTask cannot be declared together.");
			// resultVar is dereferenced here, so it must not be null.
			if (resultVar.ItemController == null)
				throw new ArgumentException("ExecuteCommissioningCommand - Cannot determine controller from given Item");
			resultVar.SimpleTask = simpleTask;
			// This is computed once, before the dialog opens. It is true only when the channel's
			// link protocol is TCP or UDP and the Endpoint check IsItem<Item>("channel") holds.
			var endpointNeed = (ChannelProperties.LinkProtocol.Get(resultVar.ItemChannel).Name ==
                            TcpLinkProtocol.Key.Name ||
                           ChannelProperties.LinkProtocol.Get(resultVar.ItemChannel).Name ==
                        UdpLinkProtocol.Key.Name) && resultVar.Endpoint.IsItem<Item>("channel");
			
			return DialogLogicAsyncExtensions.ShowAsync(PrevNextDialogLogic.Create<DriverCommandCommissioningResult>((prev, result) =>
			{
				// A null prev means the dialog is asking for its first page.
				if (prev == null)
					return PrevNextDialogLogic.CreateStage(new DriverCommandCommissioningDialog(resultVar));

				if (prev is DriverCommandCommissioningDialog)
				{
					if (endpointNeed)
						return PrevNextDialogLogic.CreateStage(new DriverCommandCommissioningEndpointDialog(resultVar));
					// The simple-task path and the factory path build the command page with
					// different stage arguments.
					if (simpleTask != null)
						return PrevNextDialogLogic.CreateStage(new DriverCommandCommissioning2Dialog(resultVar, false), false, false, 1, true);
					return PrevNextDialogLogic.CreateStage(new DriverCommandCommissioning2Dialog(resultVar, false), true);
				}

				if (prev is DriverCommandCommissioningEndpointDialog)
				{
					if (simpleTask != null)
						return PrevNextDialogLogic.CreateStage(new DriverCommandCommissioning2Dialog(resultVar, false), false, false,1, true);
					return PrevNextDialogLogic.CreateStage(new DriverCommandCommissioning2Dialog(resultVar, false), true);
				}

				// Caller stages are asked for only after the command page or an earlier caller
				// stage, and only while the command has not failed.
				if (stagesFactory != null && !result.CommandFailed)
				{
					var userStage =
						stagesFactory(prev is DriverCommandCommissioning2Dialog ? null : prev, resultVar);
					if (userStage != null)
						return userStage;
				}

				// This is reached when there is no factory, when the factory returns null or when
				// the command failed. It shows the command page again with its flag set to true.
				return PrevNextDialogLogic.CreateStage(new DriverCommandCommissioning2Dialog(resultVar, true), false, false, 1, true);
			}), dialogTitle);
		}


		/// <summary>
		/// Each listed code maps to a fixed string passed through GT._.
		/// </summary>
		public static string GetErrorMessageDriverCommand(ErrorCodes errorCode)
		{
			var message = "";

			switch (errorCode)
			{
				case ErrorCodes.FailedToConnect:
					message = GT._("Failed to connect to PLC or configured device not available. Probably incorrect IP settings.");
					break;
				case ErrorCodes.NotRegistered:
					message = GT._("PLC is not registered on Proxy server.");
					break;
				case ErrorCodes.NotCommissioningMode:
					message = GT._("PLC must be in Commissioning mode");
					break;
				case ErrorCodes.UnknownChannel:
					message = GT._("Selected channel does not exist in the PLC");
					break;
				case ErrorCodes.UnknownDriverCommand:
					message = GT._("Selected command not available for selected PLC");
					break;
				case ErrorCodes.DriverCommandTimeout:
					message = GT._("Timeout while communication with module");
					break;
				case ErrorCodes.ModuleCommissioningNoCommunicationBlock:
					message = GT._("Nothing configurable for selected module");
					break;
				case ErrorCodes.NoSuchFile:
					message = "!!! FIXME NoSuchFile !!!";
					break;
				case ErrorCodes.BusError:
					message = GT._("Bus error occured");
					break;
				case ErrorCodes.OutOfBounds:
					message = GT._("Value is out of bounds");
					break;
				case ErrorCodes.WrongParameter:
					message = GT._("Wrong parameter");
					break;
				case ErrorCodes.DriverCommandProtocolError:
					message = GT._("Protocol error occured");
					break;
				case ErrorCodes.Unknown:
					message = GT._("Unspecified error.");
					break;
				default:
					// Any code not listed falls here. ToString gives the enum member name, or the
					// number for a value with no defined member.
					message = SH.Format(GT._("Unknown error occurred ({0})."), errorCode.ToString());
					break;
			}
			return message;
		}
	}
}
