/*
 * Registers a command for "controller" items that opens the SSL certificate management dialog for
 * the chosen controller and awaits its boolean result. The command is enabled only in the default
 * editing mode, and only when no keyed RoutedCommand activity is running or the internal activity
 * context is active.
 */
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class ControllerCommandsImpl
    {
        [ItemDefinition, Definition("controller")]
        static IDefinitionChunk m_ManageCertificates_Impl = ItemCommandDefinition.Create<Item, object>(ControllerCommands.ManageCertificates, async delegate (Item controller, object _)
        {
            await new ManageCertificatesDialog(controller).ShowCloseAsync<bool>(GT._("Manage SSL Certificates"), null, false, false).OnResult<bool>();
        }, (controller, _) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());
    }
}
