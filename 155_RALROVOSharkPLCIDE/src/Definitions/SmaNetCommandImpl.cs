/*
 * Defines handlers for three SMA NET commands on items tagged "channel". Each handler is a private
 * static field initialised by ItemCommandDefinition.Create with a command, an async body and a
 * predicate that decides when the command may run. The fields are not read within this class; they
 * carry the ItemDefinition and Definition attributes. Creating and searching for devices delegate
 * to SmaNetHelpers, while setting an address runs a two-stage dialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.Infrastructure.StandardExtensions;

using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Messaging;
using RALROVO.SharkPLC.IDE.Definitions.Rri.Commands;

using RALROVO.Core.Extensions;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    #region Definition of handlers on SMA NET specific commands

    //...........................................................................................
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal static class SmaNetCommandImpl
    {

        //.............................................................................
        [ItemDefinition]
        [Definition(new string[] { "channel" })]
        private static IDefinitionChunk m_CreateSmaNetDeviceCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(SmaNetCommands.CreateSmaNetDevice,
            async (x, par) =>
            {
                // Names come from DefaultDeviceNamingGenerator, that is the eight-digit serial, an
                // underscore, then the device type. The predicate enables this command only in the
                // default editing mode, and only when no keyed RoutedCommand activity is open or
                // an internal activity is active.
                await SmaNetHelpers.ProcessCreateDeviceCmd(x, new DefaultDeviceNamingGenerator());
            },
            (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());

        //.............................................................................
        [ItemDefinition]
        [Definition(new string[] { "channel" })]
        private static IDefinitionChunk m_SearchForDevicesCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(SmaNetCommands.SearchForDevices,
            async (x, par) =>
            {
                // Uses the same naming scheme as device creation, but its predicate always returns
                // true, so the search is offered in every mode.
                await SmaNetHelpers.ProcessSearchForDevicesCmd(x, new DefaultDeviceNamingGenerator());
            },
            (x, par) => true);

        //.............................................................................
        [ItemDefinition]
        [Definition(new string[] { "channel" })]
        private static IDefinitionChunk m_SetDeviceAddressCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(SmaNetCommands.SetDeviceAddressTask,
            async (x, par) =>
            {
                // The stage factory receives the previous dialog. With none, it starts the address
                // dialog; after that dialog, it shows a progress dialog built from that dialog's
                // Result and marked as the last step; any other dialog yields no further stage.
                // The final result is passed to OnResult.
                await PrevNextDialogLogic.Create<SetSmaNetDeviceAddressResult>((dd, res) =>
                                                dd == null ? PrevNextDialogLogic.CreateStage(new SetSmaNetDeviceAddressDialog(x), false, false, 1, isLastStep: false)
                                                : dd is SetSmaNetDeviceAddressDialog ? PrevNextDialogLogic.CreateStage(new SetSmaNetDeviceAddressProgressDialog(dd.Result), false, false, 1, isLastStep: true)
                                                : null)
                                                .ShowAsync(GT._("Set device address"))
                                                .OnResult();
            },
            (x, par) => true);
    }
    #endregion
}
