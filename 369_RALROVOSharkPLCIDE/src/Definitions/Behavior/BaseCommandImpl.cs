/*
 * Registers how the Find command behaves for FBD nodes. It hands off to a global search across the
 * current project, matching case and whole words. The search text is the node's resolved variable
 * name, or else the node's own name identifier.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
  public class BaseCommandImpl
  {
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    static IDefinitionChunk m_FindCommandImplementation = ItemCommandDefinition.Create<FbdNode, object>(
      BaseCommands.Find,
      (x, element) =>
      {
        // A resolved variable reference takes priority over the node's own name. If neither is
        // available, the command does nothing.
        if (x.VariableRef != null && x.VariableRef.IsResolved)
          BaseCommands.GlobalSearch.InvokeIfCan(new GlobalSearchInfo()
          {
            Text = x.VariableRef.Element.NameIdentifier.Value,
            MatchCase = true,
            WholeWord = true,
            Scope = GlobalSearchInfo.ScopeType.CurrentProject,
            RegularExpression = string.Empty
          });
        else if (x.NameIdentifier != null && !x.NameIdentifier.Equals(CanonicalIdentifier.Empty))
          BaseCommands.GlobalSearch.InvokeIfCan(new GlobalSearchInfo()
          {
            Text = x.NameIdentifier.Value,
            MatchCase = true,
            WholeWord = true,
            Scope = GlobalSearchInfo.ScopeType.CurrentProject,
            RegularExpression = string.Empty
          });
      }, (x, element) =>
      {
        // Mirrors the two execute branches, so Find is offered only when one of the two search
        // texts exists.
        if (x.VariableRef != null && x.VariableRef.IsResolved)
          return true;
        else if (x.NameIdentifier != null && !x.NameIdentifier.Equals(CanonicalIdentifier.Empty))
          return true;
        else
          return false;
      });
  }
}
