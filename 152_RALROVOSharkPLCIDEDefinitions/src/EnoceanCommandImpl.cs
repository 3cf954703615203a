/*
 * Defines the AttachSensorId command for device items. Executing it shows a new
 * AttachSensorIdDialog through DialogLogicExtension.Show with two empty callbacks, and a second
 * lambda decides when the command can execute.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class EnoceanCommandImpl
    {
        private static RALROVO.ApplicationModel.Infrastructure.Document.Factory m_Factory = RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current;
        
        /// <summary>
        /// The attributes mark this chunk as an item definition for "device" items; nothing in this
        /// class reads the field.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        private static IDefinitionChunk m_AttachSensorIdCommandImplementation = ItemCommandDefinition.Create<Item, object>(
            EnoceanCommands.AttachSensorId,
            (x, par) =>
            {
                DialogLogicExtension.Show(new AttachSensorIdDialog(), "test",
                    (result) =>
                    {
                        
                    },
                    () =>
                    {
                    }, null);
                
            }
            , (x, par) =>
            {
                    // Executable only while the default editing mode is current, and only when no
                    // RoutedCommand key is held in the keyed singleton activity context or an
                    // internal activity is active; otherwise the result is false.
                    if ((!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>())
                        || (InternalActivityContext.IsActive))
                        return EditingModes.Default.IsCurrent();
                    return false;
            }
            );
    }
}
