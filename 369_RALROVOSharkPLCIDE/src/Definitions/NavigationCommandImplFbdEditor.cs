/*
 * Finds the function-block-diagram node that a trace entry points to, and backs a GoTo command
 * that jumps to that node. FindIncidentNode reuses the code unit and node already stored on the
 * trace. If no code unit is stored yet, it takes the first "fbd" code unit among the trace's
 * sub-items and maps the trace line to a node through the graph's extent table. The GoTo command
 * opens that code unit's editor, then hands the node to the editor's own GoTo command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class NavigationCommandImplFbdEditor
    {
        public static FbdNode FindIncidentNode(CommonTraceEntryContent trace, out Item codeUnit)
        {
            codeUnit = null;
            // A default AssociatedCodeUnit means the trace was never tagged, so the code unit and
            // node have to be worked out from the trace itself.
            if (FbdModelProperties.AssociatedCodeUnit.HasDefaultValue(trace))
            {
                codeUnit = ((object[])trace.SubItems).OfType<Item>()
                    .WhereIsItem("codeunit")
                    .FirstOrDefault(cu => cu.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "fbd");

                if (codeUnit == null) return null;
                // A code unit that has no solution ancestor yields no node.
                if (codeUnit.ParentsFirstOrDefault("solution") == null) return null;

                var graph = codeUnit.GetDocument() as FbdGraph;
                if (graph == null) return null;

                var codeExtent2NodeMap = graph.Get(FbdModelProperties.CodeExtent2NodeMap);
                if (codeExtent2NodeMap == null) return null;

                // Item1 holds extent start lines in ascending order, as BinarySearch requires, and
                // Item2 holds the matching node at the same index.
                var line = Array.BinarySearch(codeExtent2NodeMap.Item1, trace.Line);
                if (line >= 0)
                {
                    return codeExtent2NodeMap.Item2[line].Target;
                }
                else if (line < 0 && ~line >= 1)
                {
                    return codeExtent2NodeMap.Item2[~line - 1].Target;
                }
                else return null;
            }
            else
            {
                codeUnit = FbdModelProperties.AssociatedCodeUnit.Get(trace).Element;
                if (codeUnit == null) return null;
                if (codeUnit.ParentsFirstOrDefault("solution") == null) return null;
                // A tagged trace with no stored node has nothing to navigate to.
                if (FbdModelProperties.AssociatedNode.HasDefaultValue(trace)) return null;
                return trace.Get(FbdModelProperties.AssociatedNode).Target;
            }

        }

        [CommandImplementation]
        static ICommand m_GoToCommandImplementation =
            new RoutedCommandModel<CommonTraceEntryContent>(
                BaseCommands.GoTo,
                async trace =>
                {
                    Item codeUnit;

                    var node = FindIncidentNode(trace, out codeUnit);
                    if (node == null) return;
                    var graph = (FbdGraph)node.Graph;
                    // The editor is opened and awaited first, since TryGetEditor is called only
                    // after that to fetch the code unit's editor.
                    await codeUnit.Invoke(SolutionItemCommands.OpenEditor);
                    var ede = OpenEditorCommandContract.TryGetEditor(codeUnit) as ICommandable;
                    // First throws if the editor's "ICommandable" lookup has no attachment bound
                    // to FbdEditorCommands.GoTo.
                    var cmd = (ICommand)((IEnumerable<object>)GlobalContext.LookupManager.GetLookup(ede, true)["ICommandable"])
                        .OfType<IRoutedCommandAttacheable>()
                        .First(r => r.Command == FbdEditorCommands.GoTo);

                    if (cmd.CanExecute(node))
                        cmd.Execute(node);
                }, SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate);
    }
}
