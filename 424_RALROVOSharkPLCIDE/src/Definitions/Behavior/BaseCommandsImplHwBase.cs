/*
 * Binds the GoTo command for trace entries. It finds the Modbus device, channel and optional
 * datapoint that the trace refers to, opens the device editor, and asks that editor to select the
 * datapoint by its position among the device's children.
 */
using System;
using System.Linq;
using System.Windows.Input;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
	/// <summary>
	/// Базовые реализации команд
	/// </summary>
	static class BaseCommandsImplHwBase
	{
		/// <summary>
		/// Открытие данных (регистра, датапоинта, устройства), на которые ссылается трейс
		/// </summary>
		[CommandImplementation]
		static ICommand m_BaseGoToCommandImplementation =

			new RoutedCommandModel<CommonTraceEntryContent>(BaseCommands.GoTo, async trace => {
				// A negative line means the trace has no location, so nothing is opened.
				if(trace.Line < 0)
					return;

				var channel = trace.SubItems.OfType<Item>().WhereIsItem("hw.server.channel").FirstOrDefault();
				var device = trace.SubItems.OfType<Item>().WhereIsItem("hw.server.device").FirstOrDefault();
				// Both a channel and a device are required, though only the device is used
				// afterwards.
				if(channel == null || device == null) return;

				var deviceParameters = DeviceProperties.DeviceParameters.Get(device);
				// Only Modbus devices go on to the editor's SelectElement step.
				if(!(deviceParameters is ModbusDeviceParameters)) return;

				var datapoint = trace.SubItems.OfType<Item>().WhereIsItem("hw.server.datapoint").FirstOrDefault();

				await device.Invoke(SolutionItemCommands.OpenEditor);
				if(!(OpenEditorCommandContract.TryGetEditor(device) is ICommandable editor)) return;
				// Without a datapoint, the editor stays open on the device itself.
				if(datapoint == null) return;
				try {
					// An out-of-range selection is ignored, leaving the editor open with nothing
					// selected.
					await editor.InvokeIfCan(ModbusServerCommands.SelectElement, ((TreeModel)device).Children.IndexOf(datapoint));
				} catch(ArgumentOutOfRangeException) {
				}
			}, trace => SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate(trace));
	}
}
