/*
 * Implements the GoTo command for trace entries. It takes the entry's first sub-item whose code
 * unit language is "st", opens that unit's editor, and turns the entry's line and column into a
 * text anchor. The anchor is then handed to the editor's own StEditorCommands.GoTo command.
 * Whether the command can run is decided by the global solution command predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class NavigationCommandImplTextEditor
    {
        [CommandImplementation]
        static System.Windows.Input.ICommand m_GoToCommandImplementation = new RoutedCommandModel<CommonTraceEntryContent>(
            BaseCommands.GoTo, 
            async (trace) =>
            {
                // FirstOrDefault with the as cast gives null when no ST sub-item exists or it is
                // not an Item; that null is checked below.
                var codeunit = trace.SubItems.FirstOrDefault(t => t.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st") as Item;

                // Both guards return before OpenEditor runs, so an entry with a negative line or
                // no ST unit opens nothing.
                if (trace.Line < 0)
                    return;

                if (codeunit == null)
                    return;

                // Awaited so the editor exists before TryGetEditor looks it up; if no commandable
                // editor is found, the command stops silently.
                await codeunit.Invoke(SolutionItemCommands.OpenEditor);
                var doc = (StDocument)codeunit.GetDocument();
                var editor = OpenEditorCommandContract.TryGetEditor(codeunit) as ICommandable;
                if (editor == null)
                    return;

                // ArgumentOutOfRangeException from the offset or anchor step is ignored, so a
                // position outside the current text leaves the editor as it is.
                try
                {
                    var offset = doc.Document.GetOffset(trace.Line, trace.Column);
                    var errors = doc.Errors;
                    var anchor = doc.Document.CreateAnchor(offset);
                    // Reads the editor's routed command bindings from the lookup manager; First
                    // throws if the editor has no GoTo binding.
                    var goto_st = (System.Windows.Input.ICommand)((IEnumerable<object>)GlobalContext.LookupManager.GetLookup(editor, true)["ICommandable"])
                                    .OfType<IRoutedCommandAttacheable>().First(r => r.Command == StEditorCommands.GoTo);

                    if (goto_st.CanExecute(anchor))
                        goto_st.Execute(anchor);
                }
                catch (ArgumentOutOfRangeException) { }
            },
            (trace) => SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate(trace)
            );
    }
}
