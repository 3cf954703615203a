/*
 * Defines the SCADA parts of the Delete and GoTo commands and a transient flag for trace entries.
 * Delete is a compound of contract steps. After targets are determined, the first handler finds
 * the terminals that use any data point table template being deleted and records them as delete
 * data. After the operation is performed, the second handler reads that data back and clears the
 * data point table property on those terminals. GoTo opens a template named in a trace entry's
 * sub-items and asks its editor to select the reported line and column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Validation;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor.IDE613;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using Microsoft.Practices.Composite.Events;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class BaseCommandsImplScadaEditor
    {
        /// <summary>
        /// Defaults to false and is transient; when true on a trace entry, GoTo returns before
        /// opening any editor.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(CommonTraceEntryContent))]
        public static readonly PropertyDefinitionBase<bool> IgnoreDpTableTemplateProperty = PropertyDefinitions.DefineSimple<bool>("RALROVO.SharkPLC.IDE.Definitions.BaseCommands.GoTo.IgnoreDpTableTemplate", false, null, PropertyFlags.Transient);

        /// <summary>
        /// Used twice: as the suffix of the per-terminal delete-data key, and as the marker value
        /// the second handler looks for.
        /// </summary>
        public static readonly string TerminalsKey = GT._("On terminals");
        public static readonly string TemplatesKey = GT._("In templates");

        [CommandImplementation]
        private static ICommand m_DeleteCommandImplementation = CommandFactory.CreateCompound<IDeletable>(
            lookupkey: "ISelectable",
            command: BaseCommands.Delete,
            commandParts: new ContractCommandPartColl<IDeletable, object>
            {
                DeleteCommandContract.TargetsDetermined,

                (_, __) =>
                {
                    // if templates are deleting, remember on which terminals they were used

                    var items = DeleteCommandContract.GetUnwrappedTargets().OfType<Item>().ToList();
                    // Runs between TargetsDetermined and the DataChecked step, so the terminal
                    // data is recorded before checking.
                    if (items.Count == 0)
                        return;

                    // Only items of type dp_table_template whose document really is a
                    // DpTableTemplate count; other targets are ignored.
                    var dpTableTemplates = items
                        .Where(item => item != null && item.TypeId == "dp_table_template")
                        .Select(item => item.GetDocument())
                        .OfType<DpTableTemplate>()
                        .ToList();

                    if (dpTableTemplates.Count == 0)
                        return;

                    // Groups every terminal in the solution, minus those being deleted, by its
                    // template document; a terminal with no property or no template lands in the
                    // null group, which is dropped.
                    var usedTemplates = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("terminal").OfType<Item>()
                        .Except(items)
                        .GroupBy(terminal =>
                        {
                            var templateExportInfo = SCADATerminalProperties.DataPointTableProperty.Get(terminal);
                            if (templateExportInfo == null)
                                return null;
                            return templateExportInfo.Template?.GetDocument() as DpTableTemplate;
                        })
                        .Where(group => group.Key != null)
                        .ToList();

                    bool atLeastOneCheck = false;
                    foreach (var group in usedTemplates)
                    {
                        // Only groups whose template is among those being deleted produce delete
                        // data.
                        if (dpTableTemplates.Contains(group.Key))
                        {
                            atLeastOneCheck = true;
                            // The key is the fixed prefix, a dot, then TerminalsKey, so every
                            // matching group writes under the same key.
                            string key = $"{"RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate"}.{TerminalsKey}";
                            var value = group.Select(terminal => terminal.GetName()).ToArray();
                            DeleteCommandContract.SetDeleteData(key, value);
                        }
                    }

                    // This marker under the bare prefix key is what the second handler reads to
                    // decide whether terminals need clearing.
                    if (atLeastOneCheck)
                        DeleteCommandContract.SetDeleteData("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate", TerminalsKey);
                },
                RC.When(DeleteCommandContract.DataChecked),

                DeleteCommandContract.OperationPerformed,

                (_, __) =>
                {
                    // if templates are deleted 

                    if (CommandContext.CurrentToken.IsCancellationRequested || DeleteCommandContract.IsOperationAllowed() == false)
                        return;

                    // Empty when no deleted template was in use, so nothing is touched.
                    var deletedUsedTemplates = DeleteCommandContract.GetDeleteData<object>("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate").OfType<string>().Distinct().ToList();
                    if (deletedUsedTemplates.Count == 0)
                        return;

                    // Targets and templates are rebuilt here instead of reusing the first
                    // handler's lists.
                    var target = DeleteCommandContract.GetUnwrappedTargets().OfType<Item>().ToList();
                    if (target.Count == 0)
                        return;

                    var dpTableTemplates = target
                        .Where(item => item != null && item.TypeId == "dp_table_template")
                        .Select(item => item.GetDocument())
                        .OfType<DpTableTemplate>()
                        .ToList();

                    if (dpTableTemplates.Count == 0)
                        return;

                    IEnumerable<Item> usedTemplates = Enumerable.Empty<Item>();

                    // Terminals are only scanned when the marker was recorded; otherwise the list
                    // stays empty.
                    if (deletedUsedTemplates.Contains(TerminalsKey))
                    {
                        usedTemplates = usedTemplates.Concat(GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("terminal").OfType<Item>());
                    }

                    // Terminals that are themselves being deleted are skipped.
                    usedTemplates = usedTemplates
                        .Except(target)
                        .ToList();

                    foreach (var item in usedTemplates)
                    {
                        var templateExportInfo = SCADATerminalProperties.DataPointTableProperty.Get(item);
                        // OfType dropped null documents from the list, so a terminal with no
                        // template never matches.
                        if (templateExportInfo != null && dpTableTemplates.Contains<IDocument>(templateExportInfo.Template?.GetDocument()))
                        {
                            // Setting null detaches the terminal from the deleted template.
                            SCADATerminalProperties.DataPointTableProperty.Set(item, null);
                        }
                    }
                }},

            canExecuteHandler: (items, parameter) =>
            {
                // This implementation always reports the command as executable.
                return true;
            }
        );


        [CommandImplementation]
        private static ICommand m_BaseGoToCommandImplementation = new RoutedCommandModel<CommonTraceEntryContent>(BaseCommands.GoTo, async trace =>
        {
            // A negative line means the trace has no position to go to.
            if (trace.Line < 0)
                return;

            Item item = null;
            Item itemLast = null;

            // An IHmiTemplate item resets the pick only after a template has been seen. For
            // example, [template A, hmi X] ends with item null and returns; [A, X, B] ends with B;
            // [hmi X, A] ends with A.
            foreach (var subItem in trace.SubItems.OfType<Item>())
            {
                if (subItem.IsItem("dp_table_template"))
                {
                    itemLast = null;
                    item = subItem;
                }
                else if ((item != null || itemLast != null) && subItem.GetDocument() is IHmiTemplate)
                {
                    item = null;
                    itemLast = subItem;
                }
            }

            if (item == null)
                return;

            // Checked only after a template is found, so the flag just suppresses navigation.
            if (IgnoreDpTableTemplateProperty.Get(trace))
                return;

            // The editor must be opened first so that TryGetEditor can find it.
            await item.Invoke(SolutionItemCommands.OpenEditor);
            var editor = OpenEditorCommandContract.TryGetEditor(item) as ICommandable;
            if (editor == null)
                return;

            // The editor command takes the position as a (line, column) tuple.
            var range = new Tuple<int, int>(trace.Line, trace.Column);

            // An out-of-range position is swallowed, so navigation simply does nothing.
            try
            {
                // Looks up the opened editor's command bound to ChangeSelectedVariableFromResults.
                var command = (ICommand)
                    GlobalContext.LookupManager.GetLookup(editor)["ICommandable"]
                    .OfType<IRoutedCommandAttacheable>()
                    .Where(r => r.Command == DpTableEditorCommands.ChangeSelectedVariableFromResults)
                    .FirstOrDefault();

                if (command != null && command.CanExecute(range))
                    command.Execute(range);
            }
            catch (ArgumentOutOfRangeException) { }
        },
        trace =>
        {
            // Enabled whenever the global solution-command predicate allows it, in any mode.
            return SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate(trace);
        });
    }
}
