/*
 * Handles the delete command's side effects when HMI graphic templates are deleted. Any remaining
 * controller or terminal whose device template property points at a deleted template is affected.
 * The evaluate step runs before the data check and only records which devices are affected. The
 * post-operation step runs after the delete and clears those template references. The two steps
 * share nothing but the delete data written through DeleteCommandContract, so the second step
 * recomputes the removed items and scans the devices again.
 */
namespace RALROVO.SharkPLC.IDE.Definitions {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Definitions.Document;
    using RALROVO.ApplicationModel.Definitions.QuietOperation;
    using RALROVO.ApplicationModel.Definitions.Resources;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Infrastructure.QuietOperation;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.CommentEditor;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.References;
    using RALROVO.SharkPLC.IDE.Definitions.Infrastructure;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Definitions.Utility;
    using RALROVO.SharkPLC.IDE.Infrastructure;
    using RALROVO.SharkPLC.IDE.Views.Dialog;
    using RALROVO.SharkPLC.IDE.Views.Popups;

    using GT = RALROVO.Core.Gettext.GT;
    using PDB = RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase;

    static class BaseCommandsImplWebEditor {
      /// <summary>
      /// Serves two purposes: it prefixes per-kind keys such as
      /// "&lt;HmiTemplateKey&gt;.&lt;ControllersKey&gt;" that collect device names, and it is
      /// itself the key listing which device kinds were affected.
      /// </summary>
      const string HmiTemplateKey = "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate";

      [CommandImplementation]
      static ICommand m_DeleteCommandImplementation = CommandFactory.CreateCompound<IDeletable>(
        "ISelectable",
        BaseCommands.Delete,
        new ContractCommandPartColl<IDeletable, Object> {
          DeleteCommandContract.TargetsDetermined,
          /* evaluate */ (x, parameter) => {
            // Kept as a set so the Contains check below is fast; devices that are being deleted
            // themselves must not be reported or updated.
            var removedItems = BaseCommandsImplHmiBase.GetRemovedItems().ToHashSet();

            HashSet<Guid> hmiGraphicTemplateIds = removedItems.WhereIsItem("hmi_graphic_template").Select(item => item.GetId()).ToHashSet();

            // Deleting anything other than graphic templates needs no extra handling here.
            if (hmiGraphicTemplateIds.Count == 0) {
              return;
            }

            var allTargetDevices = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsAnyItemOf(
              "controller",
              "terminal").OfType<Item>();

            var remainingDevices = allTargetDevices.Where(dev => !removedItems.Contains(dev));

            bool controllersAffected = false;
            bool terminalsSffected = false;
            foreach (Item dev in remainingDevices) {
              // A device can hold one aggregated value per configuration, and only
              // HmiGraphicTemplateExportInfo values carry a template id to compare.
              foreach (var aggregatedConfValue in BaseCommandsImplHmiBase.GetAggregablePropertyValues(ControllerPropertiesWebEditor.DeviceTemplate, dev)) {
                var webEditorInfo = aggregatedConfValue.Value as HmiGraphicTemplateExportInfo;
                if (webEditorInfo != null) {

                  var hmiGraphicTemplateId = webEditorInfo.TemplateId;

                  // check if any HmiGraphicTemplate
                  if (hmiGraphicTemplateIds.Contains(hmiGraphicTemplateId)) {
                    if (dev.IsItem("controller")) {
                      controllersAffected = true;
                      string deleteDataKey = string.Format("{0}.{1}", HmiTemplateKey, BaseCommandsImplHmiGraphicEditor.ControllersKey);
                      // Each affected device name is stored under the key for its kind, so one
                      // controller using a deleted template in two configurations adds its name
                      // twice.
                      DeleteCommandContract.SetDeleteData(deleteDataKey, dev.GetName());
                    }
                    else if (dev.IsItem("terminal")) {
                      terminalsSffected = true;
                      string deleteDataKey = string.Format("{0}.{1}", HmiTemplateKey, BaseCommandsImplHmiGraphicEditor.TerminalsKey);
                      DeleteCommandContract.SetDeleteData(deleteDataKey, dev.GetName());
                    }
                  }
                }
              }
            }

            // The kind key is added once per kind, after the loop, rather than once per matching
            // configuration.
            if (controllersAffected) {
              DeleteCommandContract.SetDeleteData(HmiTemplateKey, BaseCommandsImplHmiGraphicEditor.ControllersKey);
            }

            if (terminalsSffected) {
              DeleteCommandContract.SetDeleteData(HmiTemplateKey, BaseCommandsImplHmiGraphicEditor.TerminalsKey);
            }
          },
          RC.When(DeleteCommandContract.DataChecked),
          DeleteCommandContract.OperationPerformed,
          /* postOperation */ (x, parameter) => {
            // Nothing is cleared if the command was cancelled or the delete was refused.
            if (CommandContext.CurrentToken.IsCancellationRequested) {
              return;
            }

            if (!DeleteCommandContract.IsOperationAllowed()) {
              return;
            }

            // An empty list means the evaluate step found no remaining device using a deleted
            // template, so the rescan below is skipped.
            if (DeleteCommandContract.GetDeleteData<Object>(HmiTemplateKey).OfType<String>().Distinct().Count() == 0) {
              // 1. HmiGraphicTemplate(s) is not used in any controller
              return;
            }

            List<Item> targetItems = DeleteCommandContract.GetUnwrappedTargets().OfType<Item>().ToList();

            // This repeats the evaluate step's lookup, because that step's local results are not
            // available here.
            var removedItems = BaseCommandsImplHmiBase.GetRemovedItems().ToHashSet();
            HashSet<Guid> hmiGraphicTemplateIds = removedItems.WhereIsItem("hmi_graphic_template").Select(item => item.GetId()).ToHashSet();

            if (hmiGraphicTemplateIds.Count == 0) {
              return;
            }

            var allTargetDevices = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsAnyItemOf(
              "controller",
              "terminal").OfType<Item>();

            var remainingDevices = allTargetDevices.Where(dev => !removedItems.Contains(dev));

            foreach (Item dev in remainingDevices) {
              bool isUpdated = false;

              foreach (var aggregatedConfValue in BaseCommandsImplHmiBase.GetAggregablePropertyValues(ControllerPropertiesWebEditor.DeviceTemplate, dev)) {
                var webEditorInfo = aggregatedConfValue.Value as HmiGraphicTemplateExportInfo;
                if (webEditorInfo != null) {

                  var hmiGraphicTemplateId = webEditorInfo.TemplateId;

                  // check if HmiGraphicTemplate
                  if (hmiGraphicTemplateIds.Contains(hmiGraphicTemplateId)) {
                    isUpdated = true;
                    // Only the value of the matching configuration is cleared; values for other
                    // configurations on the same device stay.
                    BaseCommandsImplHmiBase.ClearAggregablePropertyValue(ControllerPropertiesWebEditor.DeviceTemplate, dev, aggregatedConfValue.Configuration);
                  }
                }
              }

              if (isUpdated) {
                // The definition directory is reset once per device, and only when at least one of
                // its configurations was cleared.
                Definitions.SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Set(dev, PDB.UnsetValue);
              }
            }
          },
        },
        /* isEnabled */ (x, parameter) => {
          // This part adds no enabling condition of its own.
          return true;
        }
      );
    }
}
