/*
 * Two dialog view models share one DetectTerminalsResult. The progress dialog starts the detection
 * task in its constructor and reports no result until the task's continuation runs. That
 * continuation records success or failure, and a failure message, on the shared result. The found
 * dialog then wraps the detected terminals in views and builds a warning hint from the result's
 * flags. When a selection is required, it withholds its result until a terminal is picked, and it
 * writes the choice back into the same result object. Neither dialog lets itself be closed through
 * ICanClose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Inf = RALROVO.ApplicationModel.Infrastructure;
using Vmd = RALROVO.ApplicationModel;
using Vdl = RALROVO.ApplicationModel.View.Dialog;
using Bcmd = RALROVO.SharkPLC.IDE.Definitions.Commands.BuildCommands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.Status;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Drivers.SscpParser;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class AttachSensorIdDialog : Vdl.DialogLogicBase<bool>, Vmd.ILocallyCommandable, Vmd.ICommandable
	{
	}

	public class DetectTerminalsFoundDialog : Vdl.DialogLogicBase<DriverCommandCommissioningResult>, Vmd.ILocallyCommandable, Vmd.ICommandable, Vmd.ICanClose
	{
		/// <summary>
		/// When true, HasResult stays false and an error message is shown until SelectedTerminal is
		/// set.
		/// </summary>
		private readonly bool m_HaveToSelectTerminal;

		private KbusTerminals m_SelectedTerminal;

		/// <summary>
		/// Starts true, which matches the release-only filter that each KbusTerminalsView applies
		/// in its constructor.
		/// </summary>
		private bool m_UseOnlyReleaseStatus = true;

		private readonly KbusTerminalsView[] m_DetectedTerminals;

		private string m_Hint = GT._("Select one of the detected terminal and click Next to continue");

		private string m_ErrorMessage;

		public string Hint => m_Hint;

		public IEnumerable<KbusTerminalsView> DetectedTerminals => m_DetectedTerminals;

		public KbusTerminals SelectedTerminal
		{
			get
			{
				return m_SelectedTerminal;
			}
			set
			{
				DoPropertyChange(ref m_SelectedTerminal, "SelectedTerminal", value);
				// Re-checks the selection rule and copies the new selection into the shared result
				// object.
				UpdateResult();
			}
		}

		public bool UseOnlyReleaseStatus
		{
			get
			{
				return m_UseOnlyReleaseStatus;
			}
			set
			{
				DoPropertyChange(ref m_UseOnlyReleaseStatus, "UseOnlyReleaseStatus", value);
				// Rebuilds each terminal's compatible prototype list under the new filter, then
				// raises DetectedTerminals so bindings read the views again.
				InvalidateCompatiblePrototypes();
				RaisePropertyChanged("DetectedTerminals");
			}
		}

		public string ErrorMessage
		{
			get
			{
				return m_ErrorMessage;
			}
			set
			{
				DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
			}
		}

		public DetectTerminalsFoundDialog(DriverCommandCommissioningResult result, bool haveToSelectTerminal)
		{
			// The Import setter stores false for terminals without a compatible prototype, so
			// Select all only marks the importable ones.
			base.CommandList.AddRange(new ICommand[2]
			{
				new RoutedCommandModel<object>(Bcmd.SelectAll, delegate
				{
					if (DetectedTerminals != null)
					{
						foreach (KbusTerminalsView item in DetectedTerminals)
						{
							item.Import = true;
						}
					}
				}, (object x) => true),
				new RoutedCommandModel<object>(Bcmd.DeselectAll, delegate
				{
					if (DetectedTerminals != null)
					{
						foreach (KbusTerminalsView item2 in DetectedTerminals)
						{
							item2.Import = false;
						}
					}
				}, (object x) => true)
			});
			base.Result = result;
			m_HaveToSelectTerminal = haveToSelectTerminal;
			// The default hint is only kept when a selection is required, though warnings below
			// can still set one.
			if (!m_HaveToSelectTerminal)
			{
				m_Hint = null;
			}

			List<string> list = new List<string>();
			DetectTerminalsResult detectTerminalsResult = result as DetectTerminalsResult;
			if (detectTerminalsResult.KbusMalfunction)
			{
				list.Add(GT._("!!! KBUS Malfunction, results may be incorrect"));
			}

			if (detectTerminalsResult.IncorrectMapping)
			{
				list.Add(GT._("Terminals in project differs from physical connected"));
			}

			// Warnings replace the hint, one per line; with both flags set, the hint shows two
			// lines and the selection prompt is dropped.
			if (list.Count > 0)
			{
				m_Hint = string.Join("\n", list);
				RaisePropertyChanged("Hint");
			}

			// Each KbusTerminalsView constructor fills its terminal's compatible prototypes with
			// the release-only filter.
			m_DetectedTerminals = detectTerminalsResult.DetectedTerminals.Select((KbusTerminals x) => new KbusTerminalsView(x)).ToArray();
			// Sets the initial HasResult state; with a required selection and no terminal chosen
			// yet, this starts as false with an error message.
			UpdateResult();
		}

		private void InvalidateCompatiblePrototypes()
		{
			KbusTerminalsView[] detectedTerminals = m_DetectedTerminals;
			foreach (KbusTerminalsView kbusTerminalsView in detectedTerminals)
			{
				kbusTerminalsView.FillCompatiblePrototypes(m_UseOnlyReleaseStatus);
			}
		}

		private void UpdateResult()
		{
			if (SelectedTerminal == null && m_HaveToSelectTerminal)
			{
				base.HasResult = false;
				ErrorMessage = GT._("Sensor has to be selected to continue");
				return;
			}

			// When no selection is required, a null SelectedTerminal is still accepted and written
			// into the result.
			base.HasResult = true;
			ErrorMessage = null;
			(base.Result as DetectTerminalsResult).SelectedTerminal = SelectedTerminal;
		}

		public bool CanClose => false;
	}

	public class DetectTerminalsProgressDialog : Vdl.DialogLogicBase<DriverCommandCommissioningResult>, Vmd.ICanClose
	{
		private string m_ErrorMessage;

		private readonly TaskProgressViewHelper m_TaskView = new TaskProgressViewHelper(100.0);

		public string ErrorMessage
		{
			get
			{
				return m_ErrorMessage;
			}
			set
			{
				DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
			}
		}

		public TaskProgressViewHelper TaskView => m_TaskView;

		public TaskBundle<TaskBundleParameters, ErrorCodes> DetectionTask { get; private set; }

		public DetectTerminalsProgressDialog(DriverCommandCommissioningResult result)
		{
			base.Result = result;
			// ClientInstance is cleared before the detection task starts, and the task writes into
			// this same result object.
			base.Result.ClientInstance = null;
			// The task is started with the current command context token, so detection begins as
			// soon as the dialog is constructed.
			DetectionTask = DetectTerminals.Bundle.Invoke((TaskBundleParameters)Inf.CommandContext.CurrentToken, base.Result as DetectTerminalsResult);
			DetectionTask.AsActivity().ContinueInContextPost(delegate (TaskBundleContext<TaskBundleParameters, ErrorCodes> tb)
			{
				TaskBundle<TaskBundleParameters, ErrorCodes> taskBundle = tb.TaskBundle;
				// If OperationResult has no value or is another member, CommandFailed is left
				// unchanged, but HasResult still becomes true.
				if (taskBundle.OperationResult.HasValue)
				{
					switch (taskBundle.OperationResult.Value)
					{
						case TaskOperationResult.Failure:
							{
								result.CommandFailed = true;
								// Known error codes map to fixed messages; any other code falls
								// back to a generic message that includes the code's name.
								switch (taskBundle.Result)
								{
									case ErrorCodes.FailedToConnect:
										result.ErrorStatusText = GT._("Failed to connect to PLC. Probably incorrect IP settings.");
										break;
									case ErrorCodes.NotRegistered:
										result.ErrorStatusText = GT._("PLC is not registered on Proxy server.");
										break;
									case ErrorCodes.NotCommissioningMode:
										result.ErrorStatusText = GT._("PLC have to be in commissioning mode");
										break;
									case ErrorCodes.UnknownChannel:
										result.ErrorStatusText = GT._("Selected channel doesn't exists in PLC");
										break;
									case ErrorCodes.InvalidFunction:
										result.ErrorStatusText = GT._("Selected command isn't available for selected PLC");
										break;
									default:
										result.ErrorStatusText = SH.Format(GT._("Unknow error occurred ({0})."), taskBundle.Result.ToString());
										break;
								}

								break;
							}
						case TaskOperationResult.Success:
							Result.CommandFailed = false;
							break;
					}
				}

				base.HasResult = true;
			});
			// Until the continuation runs, the dialog reports no result.
			base.HasResult = false;
		}

		public bool CanClose => false;
	}
}
