/*
 * Wires the ValidateDataModel menu command to the current deploy-platforms manager; the command is
 * enabled only when no RoutedCommand key is active, the default editing mode is current, and the
 * manager reports that validation can run.
 */
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    internal static class DeployPlatformsCommandsImpl
    {
#pragma warning disable
        [CommandImplementation]
        private static ICommand m_DeploySolutionCommandImplementation =
            new RoutedCommandModel<object>(ActivePlatformMenuCommands.ValidateDataModel,
                args => DeployPlatformsManager.Current.ValidateDataModel(),
                args => !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() &&
                        EditingModes.Default
                            .IsCurrent() && DeployPlatformsManager.Current.CanValidateDataModel());
#pragma warning restore
    }
}
