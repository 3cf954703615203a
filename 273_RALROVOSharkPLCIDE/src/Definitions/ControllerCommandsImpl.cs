/*
 * Binds the Licensing routed command to behavior. Executing it opens the licensing dialog for the
 * chosen item, and a predicate decides when the command is enabled.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.View.Dialog;
using RALROVO.Core.RegularExpressions;

using GTSharp = RALROVO.Core.Gettext.SH;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Define command related to controller.
    /// </summary>
    static class ControllerCommandsImpl
    {
        [ItemDefinition]
        [Definition("controller")]
        static IDefinitionChunk m_Licensing =
            ItemCommandDefinition.Create<Item, object>(
                ControllerCommands.Licensing,
                async (x, par) =>
                {
                    // The item passed in must be a controller, or the dialog constructor throws
                    // ArgumentException.
                    await new LicensingDialog(x)
                        .ShowAsync(GT._("Licensing"));
                },
                (x, par) =>
                {
                    // Enabled only in the default editing mode, and only when no keyed singleton
                    // activity is keyed by a RoutedCommand or the internal activity context is
                    // active.
                    return (!KeyedSingletonActivityContext.AnyKeyOfType<System.Windows.Input.RoutedCommand>() ||
                        InternalActivityContext.IsActive) &&
                        EditingModes.Default.IsCurrent();
                });
    }

}
