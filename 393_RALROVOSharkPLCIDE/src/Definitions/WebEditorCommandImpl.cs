/*
 * Defines the controller command that uploads only the web part. On execution it saves the
 * solution, wraps the controller in a one-item deploy result marked "web" and starts the deploy
 * task. The command is enabled only in default editing mode with no competing routed command
 * activity. The controller's hardware must also report web HMI support, and it must have a
 * definition directory or a device template.
 */
namespace RALROVO.SharkPLC.IDE.Definitions {
  using System;
  using System.Threading.Tasks;
  using System.Windows.Input;

  using RALROVO.Core.Diagnostics;
  using RALROVO.SharkPLC.IDE.Definitions.Commands;
  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.ApplicationModel.Infrastructure.Document;
  using RALROVO.ApplicationModel;
  using RALROVO.ApplicationModel.Definitions.Commands;
  using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
  using RALROVO.ApplicationModel.Definitions.Document;
  using RALROVO.SharkPLC.IDE.Definitions.Command;
  using RALROVO.Core;
  using RALROVO.Core.Gettext;
  using RALROVO.SharkPLC.IDE.Definitions.Utility;
  using RALROVO.SharkPLC.IDE.Views.Dialog;
  using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
  using RALROVO.SharkPLC.IDE.Definitions.Hmi;
  using RALROVO.SharkPLC.IDE.Definitions.Infrastructure;
  using RALROVO.ApplicationModel.Definitions.QuietOperation;
  using RALROVO.Core.Extensions;
  using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
  using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.References;

  using GT = RALROVO.Core.Gettext.GT;

  static class WebEditorCommandImpl {
    private static Factory m_Factory = Factory.Current;

    [ItemDefinition]
    [Definition("controller")]
    static IDefinitionChunk m_UploadWeb = ItemCommandDefinition.Create<Item, object>(
      WebEditorCommands.UploadWeb,
      async (x, par) => {
        // The save is awaited first so that the deploy works on the saved state.
        await BaseCommands.Save.InvokeIfCan().ConfigureAwait().Post();
        var _new = new DeployResultItem(x);
        // The "web" flag on the only item is what tells the deploy task this is a web upload.
        _new.SetValue("web", true);

        var result = new DeployResult();
        result.Items = new DeployResultItem[] { _new };
        await BuildDeployCommandImpl.StartDeployTask(result, true);
      },
      (x, par) => {
        // Other routed command activity blocks the command unless an internal activity is running.
        if ((!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent()) {
          var capabilities = TerminalProperties.HwCapabilities.Get(x);
          if (capabilities != null) {
            // A missing capability key reads as 0, which disables the command.
            if (capabilities.TryGetValue<int>("capabilities.hmi.web.available", 0) != 0) {
              // Either kind of web definition is enough: a directory name or a template reference.
              return !string.IsNullOrEmpty(ControllerPropertiesWebEditor.DefinitionDirectory.Get(x)) || ControllerPropertiesWebEditor.DeviceTemplate.Get(x) != null;
            }
          }
        }
        return false;
      }
    );
  }
}
