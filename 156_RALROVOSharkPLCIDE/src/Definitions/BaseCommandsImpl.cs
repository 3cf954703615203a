/*
 * Registers the delete command implementation that keeps terminals consistent when device
 * templates (items of type dp_table_template) are deleted. Once the delete targets are known, the
 * first step groups the other solution terminals by the template document they reference. It
 * records the names of terminals that use a deleted template, and flags the TerminalsKey category
 * under HmiTemplateKey. After the data check and the delete operation, the second step reads that
 * category back. If the run was not cancelled and the operation is allowed, it clears
 * DeviceTemplate on each surviving terminal that pointed at a deleted template.
 */
#region Usings
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
#endregion

namespace RALROVO.SharkPLC.IDE.Definitions
{
  internal static class BaseCommandsImpl
  {
    /// <summary>
    /// Used both as the category value stored under HmiTemplateKey and as the suffix of the id that
    /// holds terminal names, so both steps must use this same field.
    /// </summary>
    public static readonly string TerminalsKey = GT._("On terminals");
    public static readonly string TemplatesKey = GT._("In templates");

    /// <summary>
    /// Prefix for all delete data ids written and read here; for terminals the detail id becomes
    /// this key, a dot, then TerminalsKey.
    /// </summary>
    private const string HmiTemplateKey = "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate";

    #region Delete Command

    [CommandImplementation]
    private static ICommand m_DeleteCommandImplementation = CommandFactory.CreateCompound<IDeletable>(
      lookupkey: "ISelectable",
      command: BaseCommands.Delete,
      commandParts: new ContractCommandPartColl<IDeletable, object>
        {
            DeleteCommandContract.TargetsDetermined,
            (x, parameter) =>
            {
                var items = DeleteCommandContract.GetUnwrappedTargets().OfType<Item>().ToList();
                if (items.Count == 0) return;

                //Check if the item to be removed is a template or not
                var deletedTemplates = items.Where(item => item != null && item.TypeId == "dp_table_template")
                                .Select(item => item.GetDocument())
                                .OfType<DpTableTemplateModel.DpTableTemplate>()
                                .ToList();
                // Without deleted templates nothing is recorded, so the later step finds no
                // category and leaves terminals alone.
                if (deletedTemplates.Count == 0) return;

                //================================== TerminalsKey ====================================
                var usedTerminals = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("terminal").OfType<Item>()
                                    .Except(items)
                                    .GroupBy(terminal =>
                                    {
                                        // Terminals without a template, or whose template document
                                        // is not a DpTableTemplate, get a null key and are dropped
                                        // by the following Where.
                                        var deviceTemplate = SCADATerminalProperties.DeviceTemplate.Get(terminal);
                                        if (deviceTemplate == null) return null;
                                        return deviceTemplate.Template?.GetDocument() as DpTableTemplateModel.DpTableTemplate;
                                    })
                                    .Where(group => group.Key != null)
                                    .ToList();

                bool rightOperation = false;
                // Contains compares template document objects, so a group matches only when its
                // key is one of the documents resolved from the targets.
                foreach (var usedTerminal in from usedTerminal in usedTerminals
                                             where deletedTemplates.Contains(usedTerminal.Key)
                                             select usedTerminal)
                {
                    rightOperation = true;
                    // Every matching group writes under this same id.
                    var id = string.Format("{0}.{1}", HmiTemplateKey, TerminalsKey);
                    DeleteCommandContract.SetDeleteData(id, usedTerminal.Select(terminal => terminal.GetName()).ToArray());
                }
                // Written once after the loop, and only if some terminal used a deleted template;
                // the second step depends on this flag.
                if (rightOperation) DeleteCommandContract.SetDeleteData(HmiTemplateKey, TerminalsKey);

            },
            RC.When(DeleteCommandContract.DataChecked),
            DeleteCommandContract.OperationPerformed,
            (x, parameter) =>
            {
                if (CommandContext.CurrentToken.IsCancellationRequested) return;

                if (!DeleteCommandContract.IsOperationAllowed()) return;
                // Distinct and OfType<string> reduce the recorded entries to unique category
                // strings.
                var data = DeleteCommandContract.GetDeleteData<object>(HmiTemplateKey).OfType<string>().Distinct().ToList();
                if (data.Count == 0) return;
                var targets = DeleteCommandContract.GetUnwrappedTargets().OfType<Item>().ToList();
                if (targets.Count == 0) return;

                var templateModels = targets.Where(item => item != null && item.TypeId == "dp_table_template")
                                            .Select(item => item.GetDocument())
                                            .OfType<DpTableTemplateModel.DpTableTemplate>()
                                            .ToList();
                if (templateModels.Count == 0) return;

                //================================== TerminalsKey ====================================
                var terminalItems = Enumerable.Empty<Item>();
                if (data.Contains(TerminalsKey))
                {
                    //remove DeviceTemplate
                    terminalItems = terminalItems.Concat(GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("terminal").OfType<Item>());
                }
                // Terminals that are themselves being deleted are left untouched.
                terminalItems = terminalItems.Except(targets).ToList();
                foreach (var terminal in terminalItems)
                {
                    var deviceTemplate = SCADATerminalProperties.DeviceTemplate.Get(terminal);
                    if (deviceTemplate == null) continue;
                    // Template documents are resolved again from the targets, not carried over
                    // from the first step.
                    if (!templateModels.Contains(deviceTemplate.Template?.GetDocument())) continue;
                    // Clears the terminal's reference to the deleted template.
                    SCADATerminalProperties.DeviceTemplate.Set(terminal, null);
                }
            }
        },
      (x, parameter) => true
      );
    #endregion
  }
}
