/*
 * Defines the item command for topology editing and tags its definition with the "channel" key.
 * Its availability depends on the editing mode and on whether any routed-command activity is
 * currently keyed.
 */
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class CommandImplPiranha
    {
        private static Factory m_Factory = Factory.Current;

        /// <summary>
        /// The command is available only in the default editing mode. In addition, either no keyed
        /// singleton activity of type RoutedCommand may exist, or the internal activity context
        /// must be active.
        /// </summary>
        [ItemDefinition]
        [Definition("channel")]
        static IDefinitionChunk m_EditTopologyCommandImplementation = ItemCommandDefinition.Create<Item, object>
             (
                 PiranhaCommands.EditTopology,
                 (x, par) => { },
                 (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && ModeManagerExtensions.IsCurrent(EditingModes.Default)
             );
    }
}
