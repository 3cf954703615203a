/*
 * Registers the address view commands: starting and stopping a communication mode, the
 * editing-context switch behind them, and a compound command that exchanges data blocks with a
 * controller over Modbus. Start and stop only delegate to SwitchEditingContext. That switch closes
 * every controller session when leaving address view; when entering it, it opens sessions and asks
 * the user which controllers to use if there are several, then publishes a mode event.
 * CommunicateBlock first resolves targets, channel and controller into the contract. Its second
 * phase hands the items to an open session, or else connects once and runs PerformWrites then
 * PerformReads for each enabled block on a background task.
 */
#region Using Directives

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor.DataBlocks;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using GT = RALROVO.Core.Gettext.GT;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

#endregion Using Directives

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
	internal static class CommandImplAddressView
	{
		#region Manager fields

		/// <summary>
		/// Enabled only in Default mode, only while no other command is active (unless called from
		/// the internal context), and only if the switch to AddressView is allowed; it does nothing
		/// beyond invoking SwitchEditingContext.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_StartCommunicationCommandImplementation = new RoutedCommandModel<object>(
			AddressViewCommands.StartCommunication,
			async x =>
			{
				await BaseCommands.SwitchEditingContext.InvokeIfCan(EditingModes.AddressView);
			},
			x =>
				EditingModes.Default.IsCurrent() &&
				(GlobalContext.CommandManager.IsInternalContext() ||
					!GlobalContext.CommandManager.IsActiveAnyCommand()) &&
				BaseCommands.SwitchEditingContext.CanInvoke(EditingModes.AddressView)
		);

		/// <summary>
		/// Mirror of StartCommunication: enabled only in AddressView mode and switches back to
		/// Default.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_StopCommunicationCommandImplementation = new RoutedCommandModel<object>(
			AddressViewCommands.StopCommunication,
			async x =>
			{
				await BaseCommands.SwitchEditingContext.InvokeIfCan(EditingModes.Default);
			},
			x => EditingModes.AddressView.IsCurrent() &&
				(GlobalContext.CommandManager.IsInternalContext() ||
					!GlobalContext.CommandManager.IsActiveAnyCommand()) &&
				BaseCommands.SwitchEditingContext.CanInvoke(EditingModes.Default)
		);

		/// <summary>
		/// Only two transitions do anything here, Default to AddressView and AddressView to
		/// Default; any other pair of current and requested modes runs no code. CanExecute allows
		/// every other target mode, but these two need at least one entry in the "controllers"
		/// lookup.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_SwitchEditingContextCommandImplementation =
			new RoutedCommandModel<ModeIdentity>(
				BaseCommands.SwitchEditingContext,
				async newMode =>
				{
					// Sorting by name gives the dialog and the published events a stable
					// controller order.
					var controllers = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>()
						.OrderBy(controller => controller.GetName()).ToArray();

					// Pairs each controller with its current session, which is null when none is
					// open.
					var sessions = controllers.Select(c => (c, ControllerPropertiesHwBase.AddressViewSession.Get(c)))
						.ToArray();

					if (EditingModes.AddressView.IsCurrent() &&
						ReferenceEquals(newMode, EditingModes.Default))
					{
						foreach (var session in sessions)
						{
							// The null checks skip controllers that have no open session.
							session.Item2?.Close();
							session.Item2?.Dispose();
						}

						AddressViewEvents.AddressViewModeEvent.Publish((AddressViewMode.Stop, controllers));
					}
					else if (EditingModes.Default.IsCurrent() &&
						ReferenceEquals(newMode, EditingModes.AddressView))
					{
						// With a single controller no dialog is shown and that controller's
						// session is opened directly.
						if (sessions.Length > 1)
						{
							// Every controller starts preselected (true), and the rest of this
							// branch waits for the dialog result.
							var controllerSelections = await new SelectControllersDialog(new()
							{
								DeployItems = controllers
									.Select(controller => new SelectControllersResultItem(controller, true)).ToArray()
							}).ShowAsync(SH.Format(GT._("Start address view session"), ""), "Start")
							.OnResult();

							foreach (var controllerSelection in controllerSelections.DeployItems)
							{
								// Selected controllers get a session and an unknown-state overlay
								// icon; any overlay on deselected controllers is cleared.
								if (controllerSelection.IncludeInDebug)
								{
									AddressViewSession.Open(controllerSelection.Controller);
									ItemProperties.OverlayIconProperty.Set(controllerSelection.Controller,
										BitmapCache.GetCreate(
											"pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Unknown_16_Enabled.png"));
								}
								else
								{
									ItemProperties.OverlayIconProperty.Set(controllerSelection.Controller, null);
								}
							}

							// The start event lists all controllers, not only the selected ones.
							AddressViewEvents.AddressViewModeEvent.Publish((AddressViewMode.Start, controllers));
						}
						else
						{
							var controller = sessions.First().c;
							AddressViewSession.Open(controller);
							ItemProperties.OverlayIconProperty.Set(controller,
								BitmapCache.GetCreate(
									"pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Unknown_16_Enabled.png"));

							AddressViewEvents.AddressViewModeEvent.Publish((AddressViewMode.Start, controllers));
						}
					}
				},
				newMode => (!ReferenceEquals(newMode, EditingModes.Default) &&
					!ReferenceEquals(newMode, EditingModes.AddressView)) ||
					GlobalContext.LookupManager.GlobalLookup["controllers"].FirstOrDefault() != null
			);

		/// <summary>
		/// CanExecute requires that no target's DataBlocksView predecessor has HasChange set. The
		/// two contract phases share their data only through CommunicateBlocksCommandContract.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_CommunicateBlockCommandImplementation = CommandFactory.CreateCompound(
			"IContext",
			AddressViewCommands.CommunicateBlock,
			new ContractCommandPartColl<DataBlockView, object>
			{
				CommunicateBlocksCommandContract.TargetsDetermined,
				(targets, _) =>
				{
					// Targets with errors are dropped here; if none remain, the contract is left
					// unset.
					var _targets = targets.Where(t => !t.HasErrors);
					if (!_targets.Any()) return;					// The targets are invalid

					// Grouping uses all targets, including those with errors, keyed by the wrapped
					// item of the AddressViewEditor that hosts each block. Only the first group is
					// used below, so every target gets that group's channel.
					var groupedTargets = targets.GroupBy(
						v => ((v.ParentInfo.Parent as DataBlocksView)?.ParentInfo?.Parent as AddressViewEditor).WrappedItem
					).ToList();
					if (groupedTargets.Count == 0) return;          // No controller to refer to, invalid command

					var controller = groupedTargets.First().Key;
					var channelId = HwChannelIdGenerators.Current.Get(controller).ChannelId(controller);
					var potentialController = controller.ParentsFirstOrDefault("controller");
					// Execution continues after DenyOperation and the setters still run; the
					// second phase is what stops, through IsOperationAllowed.
					if (controller == null || potentialController == null)
					{
						CommunicateBlocksCommandContract.DenyOperation();
					}
					// Each valid block is wrapped with the channel id so the helpers know where to
					// send requests.
					var items = _targets.Select(x => new AddressViewSession.PriorityItem(x.WrappedItem, channelId));
					CommunicateBlocksCommandContract.SetController(potentialController);
					CommunicateBlocksCommandContract.SetChannel(controller);
					CommunicateBlocksCommandContract.SetTargets(items);
				},
				CommunicateBlocksCommandContract.OperationPerformed,
				async (_, _) =>
				{
					// The second phase does nothing if the command was cancelled or the first
					// phase denied the operation.
					if (CommandContext.CurrentToken.IsCancellationRequested || CommunicateBlocksCommandContract.IsOperationAllowed() == false)
					{
						return;
					}

					var _ = CommunicateBlocksCommandContract.GetChannel();
					var controller = CommunicateBlocksCommandContract.GetController();
					var targets = CommunicateBlocksCommandContract.GetTargets().OfType<AddressViewSession.PriorityItem>();

					if (!targets.Any()) return;   // No targets determined to work with, nothing to do.

					// Use already open communications if any.
					var runtime = ControllerPropertiesHwBase.AddressViewSession.Get(controller);
					// An open session takes the items and does the I/O itself, so no separate
					// connection is made.
					if (runtime != null)
					{
						runtime.AddPriorityItems(targets);
						return;
					}

					// Communicate with the controller.
					ControllerDriverModbusAccess? access = new ControllerDriverModbusAccess(controller, null);
					// A failed Connect is ignored; the loop below still runs, and the helpers
					// catch SscpErrorException per section or block.
					try
					{
						access.Connect();
					}
					catch
					{
					}

					// Runs off the calling thread. Writes come before reads so each read returns
					// the state after that block's writes.
					await Task.Run(() =>
					{
						foreach (var targetBlock in targets)
						{
							// Blocks with CommEnabled off are skipped entirely.
							if (targetBlock.Block.CommEnabled)
							{
								PerformWrites(targetBlock, access);
								PerformReads(targetBlock, access);
							}
						}
					});

					try
					{
						access.Disconnect();
					}
					catch
					{
					}
				}
			},
			(_targets, _param) => _targets.All(t =>
				!t.GetPredecessor<DataBlocksView>().HasChange)
		);

		#endregion Manager fields

		/// <summary>
		/// Only the four write function codes lead to requests; read-only codes fall through and do
		/// nothing.
		/// </summary>
		internal static void PerformWrites(AddressViewSession.PriorityItem item, ControllerDriverModbusAccess access)
		{
			switch (item.Block.Function)
			{
			case ModbusFunctionCodeEnum.WriteSingleCoil:
			case ModbusFunctionCodeEnum.WriteMultipleCoils:

				PerformCoilWrites(item, access);
				break;

			case ModbusFunctionCodeEnum.WriteSingleRegister:
			case ModbusFunctionCodeEnum.WriteMultipleRegisters:

				PerformByteArrayWrites(item, access);
				break;
			}
		}

		/// <summary>
		/// Every child is cast to CoilSection, and only sections with a value to write produce an
		/// update. Both coil functions send one WriteSingleCoil request per section at its
		/// StartingElement.
		/// </summary>
		internal static void PerformCoilWrites(AddressViewSession.PriorityItem item, ControllerDriverModbusAccess access)
		{
			var notentify = new Queue<BlockSection.SectionUpdate>();
			var block = item.Block;
			var ChannelId = item.ChannelId;
			for (int i = 0; i < block.Children.Count; i++)
			{
				var section = (CoilSection)block.Children[i];
				if (section.TryGetValueToWrite(out var ValueToWrite))
				{
					var update = new BlockSection.SectionUpdate { Target = section };
					try
					{
						var slave = ConversionUtils.GetSlave(item.Block.CommTarget);
						switch (item.Block.Function)
						{
						case ModbusFunctionCodeEnum.WriteSingleCoil:
						case ModbusFunctionCodeEnum.WriteMultipleCoils:

							access.WriteSingleCoil(ChannelId, slave, section.StartingElement, ValueToWrite);
							break;

						default:

							break;
						}

						// The PLC clock supplies the timestamp only after a successful write.
						update.TimeStamp = access.GetPlcUtcTime();
						update.IsWriteProcessed = true;
						update.Status = ValueStatus.Valid;
					}
					catch (SscpErrorException _)
					{
						update.IsWriteProcessed = false;
						update.Status = ValueStatus.Invalid;
					}

					notentify.Enqueue(update);
				}
			}

			// Updates are applied on the UI context in one batch; the lambda captures the queue
			// filled above.
			GlobalContext.UIContext.Post(_ =>
			{
				while (notentify.Count > 0)
				{
					var update = notentify.Dequeue();
					update.Target.ProcessUpdate(update);
				}
			}, null);
		}

		/// <summary>
		/// Every child is cast to ByteArraySection, and only sections with IsWritePending produce
		/// an update.
		/// </summary>
		internal static void PerformByteArrayWrites(AddressViewSession.PriorityItem item, ControllerDriverModbusAccess access)
		{
			var notentify = new Queue<BlockSection.SectionUpdate>();
			var block = item.Block;
			var ChannelId = item.ChannelId;
			for (int j=0; j < block.Children.Count; j++)
			{
				var section = (ByteArraySection)block.Children[j];
				if (section.IsWritePending)
				{
					var update = new BlockSection.SectionUpdate { Target = section };
					try
					{
						var slave = ConversionUtils.GetSlave(block.CommTarget);

						switch (block.Function)
						{
						case ModbusFunctionCodeEnum.WriteSingleRegister:

							var bytes16 = ConversionUtils.ReorderBytesInverse(section.ValueToWrite, block.ByteOrder);
							// The first two reordered bytes form the register with the high byte
							// first: for example, bytes {0x12, 0x34} give 0x1234.
							var value16 = (ushort)((bytes16[0] << 8) | bytes16[1]);
							access.WriteSingleRegister(ChannelId, slave, section.StartingElement, value16);
							break;

						case ModbusFunctionCodeEnum.WriteMultipleRegisters:

							var bytes32 = ConversionUtils.ReorderBytesInverse(section.ValueToWrite, block.ByteOrder);
							// The whole reordered buffer is sent, with TypeElementSize passed as
							// the count.
							access.WriteMultipleRegisters(ChannelId, slave, section.StartingElement, block.TypeElementSize, bytes32);
							break;
						}

						update.TimeStamp = access.GetPlcUtcTime();
						update.IsWriteProcessed = true;
						update.Status = ValueStatus.Valid;
					}
					catch (SscpErrorException _)
					{
						update.IsWriteProcessed = false;
						update.Status = ValueStatus.Invalid;
						// If the failure came before the PLC time was read, the local UTC clock is
						// used so the update still carries a time.
						if (update.TimeStamp == DateTime.MinValue)
						{
							update.TimeStamp = DateTime.UtcNow;
						}
					}

					notentify.Enqueue(update);
				}
			}

			// The queue is passed as the state argument here rather than captured.
			GlobalContext.UIContext.Post((obj) =>
			{
				var notentify = (Queue<BlockSection.SectionUpdate>)obj;
				while (notentify.Count > 0)
				{
					var update = notentify.Dequeue();
					update.Target.ProcessUpdate(update);
				}
			}, notentify);
		}

		/// <summary>
		/// Write function codes read back the same table (coils or holding registers) so the block
		/// shows the result of the write. The status starts as FrameInvalid, becomes 0 on success,
		/// or takes the exception's ErrorCode. An unknown function code sends no request, yet still
		/// gets status 0 and an empty response.
		/// </summary>
		internal static void PerformReads(AddressViewSession.PriorityItem item, ControllerDriverModbusAccess access)
		{
			var response = Memory<byte>.Empty;
			var block = item.Block;
			var ChannelId = item.ChannelId;
			var blockUpdate = new DataBlock.BlockUpdate(ErrorCodes.FrameInvalid);
			try
			{
				var slave = ConversionUtils.GetSlave(block.CommTarget);
				switch (item.Block.Function)
				{
				case ModbusFunctionCodeEnum.ReadCoils:
				case ModbusFunctionCodeEnum.WriteSingleCoil:
				case ModbusFunctionCodeEnum.WriteMultipleCoils:

					response = access.ReadCoils(ChannelId, slave, block.StartingElement, block.ElementCount);
					break;

				case ModbusFunctionCodeEnum.ReadDiscreteInputs:

					response = access.ReadDiscreteInputs(ChannelId, slave, block.StartingElement, block.ElementCount);
					break;

				case ModbusFunctionCodeEnum.ReadHoldingRegisters:
				case ModbusFunctionCodeEnum.WriteSingleRegister:
				case ModbusFunctionCodeEnum.WriteMultipleRegisters:

					response = access.ReadHoldingRegisters(ChannelId, slave, block.StartingElement, block.ElementCount);
					break;

				case ModbusFunctionCodeEnum.ReadInputRegister:

					response = access.ReadInputRegister(ChannelId, slave, block.StartingElement, block.ElementCount);
					break;

				default:

					break;
				}

				blockUpdate.LastComm = access.GetPlcUtcTime();
				blockUpdate.Status = 0;
			}
			catch (SscpErrorException ex)
			{
				blockUpdate.Status = ex.ErrorCode;
			}

			// Also runs after a failure, passing the empty response together with the error
			// status.
			ProcessResponse(block, ref blockUpdate, response);
		}

		/// <summary>
		/// Attaches the response bytes to the update and leaves it to the block whether anything
		/// changes.
		/// </summary>
		internal static void ProcessResponse(DataBlock block, ref DataBlock.BlockUpdate blockUpdate, Memory<byte> response)
		{
			blockUpdate.Data = response;
			block.UpdateIfNeeded(blockUpdate);
		}
	}
}
