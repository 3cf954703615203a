/*
 * Registers three BACnet item commands for the IDE: one clears a server device's persistent
 * object-id map, one imports EDE files into a channel and one exports a channel to EDE files. Each
 * definition pairs a command from BacnetCommands with an execute lambda and a can-execute lambda.
 * The Definition attribute ties each one to items of the named kind. Import and export first show
 * a dialog and go on to BacnetImport or BacnetExport only when the dialog returns a value.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Views;
using System;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class BacnetCommandImpl
    {
        /// <summary>
        /// Captured once, when the static class is first initialized.
        /// </summary>
        static readonly RALROVO.ApplicationModel.Infrastructure.Document.Factory m_Factory = RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current;

        [ItemDefinition]
        [Definition("hw.server.device")]
        static IDefinitionChunk m_ResetVariableIdentifiersCommandImplementation = ItemCommandDefinition.Create<Item, object>
            (
                RALROVO.SharkPLC.IDE.Definitions.Commands.BacnetCommands.ResetVariableIdentifiers, (x, par) =>
                {
                    // Assigning PropertyDefinitionBase.UnsetValue clears the stored identifier map
                    // on the device item x; par is ignored.
                    BacnetServerModel.BacnetDeviceParameters.PersistentObjectIdMapProperty.Set(x, PropertyDefinitionBase.UnsetValue);
                },
                (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent()
            );


        [ItemDefinition]
        [Definition("channel")]
        static IDefinitionChunk m_ImportEDECommandImplementation = ItemCommandDefinition.Create<Item, object>
            (
                RALROVO.SharkPLC.IDE.Definitions.Commands.BacnetCommands.ImportEDECommand,
                async (channel, parameter) =>
                {
                    var bacnetEdeImportInfo = await new BacnetEdeImportDialog().ShowAsync(GT._("Bacnet EDE Import"));

                    // Without a value from the dialog, the command ends without touching the
                    // channel.
                    if (bacnetEdeImportInfo.HasValue)
                    {
                        await BacnetImport.ImportCsvEdeFile(bacnetEdeImportInfo.Value, channel);
                    }
                },
                (channel, parameter) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent()
            );


        [ItemDefinition]
        [Definition("hw.server.channel")]
        static IDefinitionChunk m_ExportEDECommandImplementation = ItemCommandDefinition.Create<Item, object>
            (
                RALROVO.SharkPLC.IDE.Definitions.Commands.BacnetCommands.ExportEDECommand,
                async (channel, par) =>
                {
                    var bacnetEdeExportInfo = await new BacnetEdeExportDialog().ShowAsync(GT._("Bacnet EDE Export"));

                    // Without a value from the dialog, nothing is exported.
                    if (bacnetEdeExportInfo.HasValue)
                    {
                        await BacnetExport.ExportCsvEdeFile(bacnetEdeExportInfo.Value, channel);
                    }
                },
                (channel, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent()
            );
    }
}
