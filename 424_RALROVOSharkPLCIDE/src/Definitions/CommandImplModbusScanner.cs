/*
 * Registers two application commands, each of which opens a Modbus scanner dialog: one for serial
 * and one for TCP. Each dialog is awaited until it closes, with a translated title. Both commands
 * share the same availability check. They can run only in the default editing mode, and only when
 * the command manager is in its internal context or has no active command.
 */
using System;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.SerialScanner;
using RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.TcpScanner;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class CommandImplModbusScanner
    {
        /// <summary>
        /// The handler awaits the serial scanner dialog until it closes. The Boolean result is
        /// discarded, so nothing changes after the dialog closes.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_OpenSerialScannerCommandImplementation = new RoutedCommandModel<object>
             (
                 ModbusScannerCommands.OpenSerialScanner,
                 async x =>
                 {
                     await new ModbusSerialScannerDialog().ShowCloseAsync<Boolean>(_("Modbus Serial Scanner"), null, false, false);
                 },
                 x => ModeManagerExtensions.IsCurrent(EditingModes.Default) &&
                      (GlobalContext.CommandManager.IsInternalContext() || !GlobalContext.CommandManager.IsActiveAnyCommand())
             );

        /// <summary>
        /// This is the TCP counterpart of the serial command above, with an identical availability
        /// check. Only the dialog type and its title differ.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_OpenTcpScannerCommandImplementation = new RoutedCommandModel<object>
             (
                 ModbusScannerCommands.OpenTcpScanner,
                 async x =>
                 {
                     await new ModbusTcpScannerDialog().ShowCloseAsync<Boolean>(_("Modbus TCP Scanner"), null, false, false);
                 },
                 x => ModeManagerExtensions.IsCurrent(EditingModes.Default) &&
                      (GlobalContext.CommandManager.IsInternalContext() || !GlobalContext.CommandManager.IsActiveAnyCommand())
             );
    }
}
