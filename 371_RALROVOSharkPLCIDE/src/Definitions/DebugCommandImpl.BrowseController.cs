/*
 * Implements debug commands for controllers and code documents: pausing and resuming a
 * controller's communication channel, and stepping, continuing, breaking and resuming tasks on it.
 * Each command pairs an execute action with a can-execute check that needs remote debug mode, no
 * running keyed activity of RoutedCommand type, and a channel or debug scope in the right state.
 * The scope helpers tell a scope halted at a line from a running one. The execute actions repeat
 * that test before sending a debug command through the channel's IssueActionInContext.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using RALROVO.ApplicationModel;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Definitions.Events;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.Infrastructure.Document.ItemProperty;
	using RALROVO.Controls.Wpf;
	using RALROVO.SharkPLC.IDE.Controls;
	using RALROVO.SharkPLC.IDE.Definitions.BuildModel;
	using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
	using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
	using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.Codesys;
	using RALROVO.SharkPLC.IDE.Definitions.Commands;
	using RALROVO.SharkPLC.IDE.Definitions.CommonModel;
	using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
	using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
	using RALROVO.SharkPLC.IDE.Definitions.Events;
	using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
	using RALROVO.SharkPLC.IDE.Views.Dialog;
	using RALROVO.Core.Extensions;
	using RALROVO.Core.Gettext;
	using static RALROVO.Core.Gettext.GT;

	internal static partial class DebugCommandImpl
	{
		/// <summary>
		/// A document is interrupted when its debug scope is; a document with no scope yields
		/// false.
		/// </summary>
		static bool ScopeIsInterruptedState(ICodeUnitDocument doc)
		{
			return ScopeIsInterruptedState(WatchingProperties.DebugScopeProperty.Get(doc));
		}

		/// <summary>
		/// Interrupted means the scope names a controller, an exec UID and a line, and that
		/// controller's debug channel exists and is Running; any missing part gives false.
		/// </summary>
		static bool ScopeIsInterruptedState(DebugScope debugScope)
		{
			if (debugScope != null && debugScope.Controller != null)
			{
				if (debugScope.ExecUid.HasValue)
				{
					if (debugScope.Line.HasValue && ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller) != null)
					{
						return ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller).State == CommunicationState.Running;
					}
				}
			}
			return false;
		}

		static bool ScopeIsRunningState(ICodeUnitDocument doc)
		{
			return ScopeIsRunningState(WatchingProperties.DebugScopeProperty.Get(doc));
		}

		/// <summary>
		/// Mirror of the interrupted test: a controller but neither exec UID nor line, with a
		/// Running channel. A scope holding only one of UID and line is neither running nor
		/// interrupted.
		/// </summary>
		static bool ScopeIsRunningState(DebugScope debugScope)
		{
			if (debugScope != null && debugScope.Controller != null)
			{
				if (!debugScope.ExecUid.HasValue)
				{
					if (!debugScope.Line.HasValue && ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller) != null)
					{
						return ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller).State == CommunicationState.Running;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Resume is offered only while the channel is Paused, so the action never meets a null
		/// channel.
		/// </summary>
		[ItemDefinition, Definition(new[] { "controller" })]
		static IDefinitionChunk m_RunCommunicationCommandImplementation = ItemCommandDefinition.Create<Item, Object>
		(
			DebugCommands.RunCommunication,
			(x, par) =>
			{
				ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(x).Resume();
			},
			(x, par) =>
				!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
				ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
				ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(x) != null &&
				ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(x).State == CommunicationState.Paused
		);

		/// <summary>
		/// Pause is offered while the channel is Running or Faulted.
		/// </summary>
		[ItemDefinition, Definition(new[] { "controller" })]
		static IDefinitionChunk m_PauseCommunicationCommandImplementation = ItemCommandDefinition.Create<Item, Object>
		(
			DebugCommands.PauseCommunication,
			(x, par) =>
			{
				ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(x).Pause();
			},
			(x, par) =>
				!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
				ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
				ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(x) != null &&
				(ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(x).State == CommunicationState.Running ||
				 ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(x).State == CommunicationState.Faulted)
		);

		[ItemDefinition, Definition(typeof(ICodeUnitDocument))]
		static IDefinitionChunk m_StepOverCommandImplementation = ItemCommandDefinition.Create<ICodeUnitDocument, Object>
		(
			DebugCommands.StepOver,
			(cu, par) =>
			{
				// The scope is read before the test, but the test reads the property again itself,
				// so a null scope just returns.
				var debugScope = WatchingProperties.DebugScopeProperty.Get(cu);

				// Repeated here because the state may change between the can-execute check and the
				// invocation.
				if (!ScopeIsInterruptedState(cu))
				{
					return;
				}

				// The interrupted test already confirmed this channel exists.
				var comStared = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller);

				var image = debugScope.Controller.Get(CompilationProperties.ParsedVmImageProperty);

				// The exec section holding the halted code is found by the scope's exec UID in the
				// controller's parsed image.
				var exec = image.GetSectionForUID(debugScope.ExecUid.Value) as RALROVO.SharkPLC.ImageParser.ExecSection;

				// Targets the first debug info, in list order, whose offset lies past the current
				// one: with ExecOffset 0x20 and offsets 0x10, 0x24, 0x30 it picks 0x24. No match
				// yields the default value.
				var di = exec.DebugInfos.FirstOrDefault(d => d.Offset > debugScope.ExecOffset);

				comStared.IssueActionInContext(
					(client, plcAddr) =>
					{
						// With no later debug info the task is resumed; otherwise it single-steps
						// to that offset. The mask has one bit per task, so task 3 gives 1 << 3 =
						// 8.
						if (di.Equals(default(RALROVO.SharkPLC.ImageParser.DebugInfo)))
						{
							client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.DEBUG_EXEC_RESUME, (uint)(1 << debugScope.TaskNumber));
						}
						else
						{
							client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.DEBUG_EXEC_SSTEP, (uint)(1 << debugScope.TaskNumber), exec.UID, (uint)di.Offset);
						}
					});
			},
			(x, par) =>
				!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
				ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
				ScopeIsInterruptedState(x)
		);

		[ItemDefinition, Definition(typeof(ICodeUnitDocument))]
		static IDefinitionChunk m_StepIntoCommandImplementation = ItemCommandDefinition.Create<ICodeUnitDocument, Object>
		(
			DebugCommands.StepInto,
			(cu, par) =>
			{
				var debugScope = WatchingProperties.DebugScopeProperty.Get(cu);

				if (!ScopeIsInterruptedState(cu))
				{
					return;
				}

				var comStared = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller);

				var image = debugScope.Controller.Get(CompilationProperties.ParsedVmImageProperty);

				var exec = image.GetSectionForUID(debugScope.ExecUid.Value) as RALROVO.SharkPLC.ImageParser.ExecSection;

				// Same target search as step over, but the command sent below is DEBUG_EXEC_STEP
				// rather than DEBUG_EXEC_SSTEP, again resuming when nothing lies ahead.
				var di = exec.DebugInfos.FirstOrDefault(d => d.Offset > debugScope.ExecOffset);

				comStared.IssueActionInContext(
					(client, plcAddr) =>
					{
						if (di.Equals(default(RALROVO.SharkPLC.ImageParser.DebugInfo)))
						{
							client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.DEBUG_EXEC_RESUME, (uint)(1 << debugScope.TaskNumber));
						}
						else
						{
							client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.DEBUG_EXEC_STEP, (uint)(1 << debugScope.TaskNumber), exec.UID, (uint)di.Offset);
						}
					});
			},
			(x, par) =>
				!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
				ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
				ScopeIsInterruptedState(x)
		);

		[ItemDefinition, Definition(typeof(ICodeUnitDocument))]
		static IDefinitionChunk m_StepOutCommandImplementation = ItemCommandDefinition.Create<ICodeUnitDocument, Object>
		(
			DebugCommands.StepOut,
			(cu, par) =>
			{
				var debugScope = WatchingProperties.DebugScopeProperty.Get(cu);

				if (!ScopeIsInterruptedState(cu))
				{
					return;
				}

				// Step out computes no offset; it only resumes the scope's task.
				var comStared = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller);

				comStared.IssueActionInContext(
					(client, plcAddr) =>
					{
						client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.DEBUG_EXEC_RESUME, (uint)(1 << debugScope.TaskNumber));
					});
			},
			(x, par) =>
				!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
				ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
				ScopeIsInterruptedState(x)
		);

		[ItemDefinition, Definition(typeof(ICodeUnitDocument))]
		static IDefinitionChunk m_ContinueCommandImplementation = ItemCommandDefinition.Create<ICodeUnitDocument, Object>
		(
			DebugCommands.Continue,
			(cu, par) =>
			{
				var debugScope = WatchingProperties.DebugScopeProperty.Get(cu);

				if (!ScopeIsInterruptedState(cu))
				{
					return;
				}

				var comStared = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller);

				comStared.IssueActionInContext(
					(client, plcAddr) =>
					{
						// Continue sends DEBUG_EXEC_CONTINUE with the same one-bit task mask.
						client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.DEBUG_EXEC_CONTINUE, (uint)(1 << debugScope.TaskNumber));
					});
			},
			(x, par) =>
				!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
				ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
				ScopeIsInterruptedState(x)
		);

		[ItemDefinition, Definition(typeof(ICodeUnitDocument))]
		static IDefinitionChunk m_BreakCommandImplementation = ItemCommandDefinition.Create<ICodeUnitDocument, Object>
		(
			DebugCommands.Break,
			(cu, par) =>
			{
				var debugScope = WatchingProperties.DebugScopeProperty.Get(cu);

				// Break is the only command that needs a running scope rather than an interrupted
				// one.
				if (!ScopeIsRunningState(cu))
				{
					return;
				}

				var comStared = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller);

				comStared.IssueActionInContext(
					(client, plcAddr) =>
					{
						// PAUSE_EXEC_PERM is sent only if PAUSE_ALL reported success; neither
						// carries a task mask.
						if (client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.PAUSE_ALL))
						{
							client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.PAUSE_EXEC_PERM);
						}
					});
			},
			(x, par) =>
				!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
				ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
				ScopeIsRunningState(x)
		);

		[ItemDefinition, Definition(typeof(ICodeUnitDocument))]
		static IDefinitionChunk m_ResumeNormalTasksCommandImplementation = ItemCommandDefinition.Create<ICodeUnitDocument, Object>
		(
			DebugCommands.ResumeNormalTasks,
			(cu, par) =>
			{
				var debugScope = WatchingProperties.DebugScopeProperty.Get(cu);

				if (!ScopeIsInterruptedState(cu))
				{
					return;
				}

				var comStared = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller);

				comStared.IssueActionInContext(
					(client, plcAddr) =>
					{
						// Resuming normal tasks sends PAUSE_RESUME with no task mask.
						client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.PAUSE_RESUME);
					});
			},
			(x, par) =>
			{
				bool ret = !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
						ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
						ScopeIsInterruptedState(x);
				// Beyond the usual checks, the controller's evaluator state must be ES_Step or
				// ES_Paused. The scope is non-null here because the interrupted test passed.
				if (ret)
				{
					var debugScope = WatchingProperties.DebugScopeProperty.Get(x);
					var currentValueModel = ControllerProperties_Communication.StateProperty.Get(debugScope.Controller);
					var canResume = currentValueModel.EvalState == RALROVO.Drivers.SscpParser.EvaluatorState.ES_Step
										|| currentValueModel.EvalState == RALROVO.Drivers.SscpParser.EvaluatorState.ES_Paused;
					ret = ret && canResume;
				}
				return ret;
			}
		);

		/// <summary>
		/// Step out on a debug scope item instead of a code document, sending the same task resume.
		/// </summary>
		[ItemDefinition, Definition(typeof(DebugScope))]
		static IDefinitionChunk m_StepOutCommandImplementation2 = ItemCommandDefinition.Create<DebugScope, Object>
		(
			DebugCommands.StepOut,
			(debugScope, _) =>
			{
				if (!ScopeIsInterruptedState(debugScope))
				{
					return;
				}

				var comStared = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(debugScope.Controller);

				comStared.IssueActionInContext(
					(client, plcAddr) =>
					{
						client.ExecuteDebugCommand(plcAddr, RALROVO.Drivers.SscpParser.DebugCommand.DEBUG_EXEC_RESUME, (uint)(1 << debugScope.TaskNumber));
					});
			},
			(debugScope, _) =>
			{
				// The conditional operator binds last. When no RoutedCommand activity runs, or
				// InternalActivityContext is active, the result is remote debug mode and an
				// interrupted scope; otherwise it is false. Unlike the other checks, an active
				// internal context overrides a running activity.
				return
					!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() ||
					InternalActivityContext.IsActive ?
				   ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) &&
				   ScopeIsInterruptedState(debugScope) : false;
			}
		);
	}
}
