/*
 * Wires two Modbus commands to the item tree. One imports a device definition into a channel item,
 * and the other exports a server device item's definition to a CSV file. Each command gathers its
 * settings from a dialog, adds the current command token and the target item, and passes them to a
 * task bundle that does the work. Both commands share the same enablement rule. After an import in
 * simple mode, the devices listed as added are adjusted so that their data points generate
 * variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Diag;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Modbus;
using RALROVO.SharkPLC.IDE.View.Dialog;
using Microsoft.Win32;
namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class CommandImplModbus
    {
        /// <summary>
        /// Attached to items of kind "channel" through the definition attribute.
        /// </summary>
        [ItemDefinition, Definition("channel")]
        static IDefinitionChunk m_ImportDefinitionCommandImplementation
            = ItemCommandDefinition.Create(ModbusToolsCommands.ImportDefinition,
                                            async (Item x, object par) =>
                                            {
                                                var importParams = await ImportModbusDefinitionDialog.Create().ShowAsync(GT._("Import Modbus Definition")).OnResult();

                                                // The dialog builds its parameters with no channel
                                                // and an empty token, so both must be filled in
                                                // before the task runs.
                                                importParams.CancellationToken = CommandContext.CurrentToken;
                                                importParams.Channel = x;

                                                await ImportDeviceDefinitionTask.Bundle.InvokeAsync(CommandContext.CurrentToken, importParams);

                                                // In simple mode, every datapoint or dpcouple child
                                                // of each added device is set to generate retained
                                                // variables into the first code project found in the
                                                // global lookup.
                                                if (GuiModesSimpleMode.SimpleMode.IsCurrent())
                                                {
                                                    var project = (Item)GlobalContext.LookupManager.GlobalLookup["codeproj"].FirstOrDefault();

                                                    foreach (var devide in importParams.AddedDevices)
                                                    {
                                                        foreach (var cp in devide.Children.WhereIsAnyItemOf("datapoint", "dpcouple"))
                                                        {
                                                            cp.Set(DataPointPropertiesSimpleMode.GenerateVariables, true);
                                                            cp.Set(DataPointPropertiesSimpleMode.GenerateVariablesRetain, true);
                                                            cp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject, project.GetRef());
                                                        }

                                                    }
                                                }
                                            },
                                            (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());

        /// <summary>
        /// Attached to server device items; exports always use a comma delimiter.
        /// </summary>
        [ItemDefinition, Definition("hw.server.device")]
        static IDefinitionChunk m_ExportServerDeviceDefinitionCommandImplementation
            = ItemCommandDefinition.Create(ModbusToolsCommands.ExportServerDeviceDefinition,
                                            async (Item x, object par) =>
                                            {
                                                var dlg = new SaveFileDialog();
                                                dlg.Filter = GT._("CSV Files (ASCII)|*.csv|CSV Files (Win-1250)|*.csv|CSV Files (UTF-8)|*.csv");
                                                dlg.Title = GT._("Select import file");
                                                await dlg.ShowAsync().OnResult();
                                                var encoding = Encoding.UTF8;
                                                // FilterIndex is 1-based and follows the filter
                                                // order: 1 picks ASCII, 2 picks Windows-1250, and 3
                                                // (or any other value) keeps UTF-8.
                                                switch (dlg.FilterIndex)
                                                {
                                                    case 1: encoding = Encoding.ASCII; break;
                                                    case 2: encoding = Encoding.GetEncoding("Windows-1250"); break;
                                                }
                                                // The import parameter type is reused for export,
                                                // carrying the chosen file name as the file to
                                                // write.
                                                var importParams = new ImportDeviceDefinitionParams(CommandContext.CurrentToken, x, dlg.FileName, encoding, ',');
                                                await ExportServerDeviceDefinitionTask.Bundle.InvokeAsync(CommandContext.CurrentToken, importParams);
                                            },
                                            (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());
    }
}
