/*
 * Builds the RemoveGlobal compound command over a sequence of deferred references. Besides the
 * OperationChecked and DataChecked parts, its action collects the FBD graph of every code unit in
 * the solution. For each resolved reference it asks FbdEditorRefactorTask for the matching nodes
 * and appends one search result per node to RemoveGlobalCommandContract.SearchResults. The closing
 * predicate always returns true.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System.Windows.Input;

using Tasks = RALROVO.SharkPLC.IDE.Definitions.Tasks;
using CM = RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using IF = RALROVO.SharkPLC.IDE.Infrastructure;
using RM = RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using System.Collections.Generic;
using System.Linq;
using AI = RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
  static class RefactorCommandImpl
  {
    [CommandImplementation]
    static ICommand m_RemoveGlobalCommandImplementation = CommandFactory.CreateCompound(RefactorCommands.RemoveGlobal,
      new CommandPartColl<IEnumerable<DeferredReference>>
      {
        /// проверить параметр комманды OperationChecked
        RC.When(RemoveGlobalCommandContract.OperationChecked),
        RemoveGlobalCommandContract.DataChecked,
        new System.Action<IEnumerable<DeferredReference>>(references =>
        {
          // The graph list is built once and shared by every reference; items whose document is
          // not an FbdGraph become null through the as-cast and are filtered out.
          FbdGraph[] graphs = (from y in (from item in ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["solution_items"]).WhereIsItem("codeunit").OfType<Item>()
                                          select item.GetDocument() as FbdGraph)
                               where y != null
                               select y).ToArray();

          foreach (var reference in references)
          {
            // Unresolved references are skipped and add no search results.
            if (reference.IsResolved)
            {
              IEnumerable<FbdNode> nodes = null;
              // The chunk sets only Original, so the task receives no replacement value for the
              // reference.
              var refactoring = new VariableRefactorChunk { Original = reference };

              // The out parameter nodes is filled by this call before the loop below reads it.
              FbdEditorRefactorTask.ReflectChanges(refactoring, graphs, new FbdPort[] { }, out nodes, true);

              foreach (var node in nodes)
              {
                var codeUnit = node.CodeUnit;

                // Entries are appended, not merged, so a node reported for two references is
                // listed twice.
                RemoveGlobalCommandContract.SearchResults.Add(
                  new IF.HelperStructures.GlobalSearchResult
                  {
                    ScopeTypeText = GT._("FB Diagram"),
                    SourceObjectName = node.GetDisplayName(),
                    SourceObject = node,
                    SourceItem = codeUnit,
                    SourceObjectType = GT._("FBD Node"),
                    Path = BaseCommandsImplGlobalSearch.GetItemPath( codeUnit ),
                  });
              }
            }
          }
        }),
      }, x => true);

  }
}
