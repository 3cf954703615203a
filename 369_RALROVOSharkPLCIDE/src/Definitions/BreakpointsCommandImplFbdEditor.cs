/*
 * Provides the insert, delete and toggle breakpoint commands for function block diagram nodes.
 * Each command is enabled only for a non-null node whose GetIsCall is true. Insert and delete turn
 * the node into a line number through the graph's CodeExtent2NodeMap, then create or remove
 * breakpoints for that line through the breakpoint manager. Toggle has no logic of its own: it
 * reads the node's IsBreakpointNode flag and invokes one of the other two commands on the same
 * node.
 */
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Diagrams.Graphs;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using static RALROVO.Core.Extensions.ModeManagerExtensions;
using static RALROVO.Core.Extensions.FbdHelperExtensions;
using static RALROVO.Core.Extensions.ItemPropertyExtensions;
using static RALROVO.Core.Extensions.DefferedExtensions;
using static RALROVO.Core.Extensions.CommandableExtensions;
using static RALROVO.Core.Extensions.AwaitableExtensions;
using WFC = System.Collections.Generic.IEnumerable<object>;
using WF = System.Func<RALROVO.SharkPLC.IDE.Definitions.FbdModel.FbdNode, object, bool>;
using CF = System.Action<RALROVO.SharkPLC.IDE.Definitions.FbdModel.FbdNode, object>;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  static class BreakpointsCommandImplFbdEditor
  {
    //Insert breakpoint
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    static IDefinitionChunk m_InsertBreakpointCommandImplementation = ItemCommandDefinition.Create<FbdNode, object>(DebugCommands.InsertBreakpoint,
      (CF)((x, element) =>
      {
        // The map pairs line offsets in Item1 with nodes in Item2 at matching positions; if there
        // is no map, line stays at -1 and the command does nothing.
        var arr = x.Graph.Get(FbdModelProperties.CodeExtent2NodeMap);
        var line = -1;
        if (arr != null)
        {
          var index = System.Array.LastIndexOf((System.Array)arr.Item2, x);
          if (index >= 0)
            line = arr.Item1[index] + 1;
        }
        if (line >= 0)
        {
          var scope = x.Graph.Get(WatchingProperties.DebugScopeProperty);
          var cuRef = x.CodeUnit.GetRef();
          // In remote debugging with a valid scope, the breakpoint goes only to the debugged
          // controller; otherwise one is created for each Item in the global controllers lookup.
          if (EditingModes.RemoteDebug.IsCurrent() && scope.GetIsValid())
            WatchingModel.Service.BreakpointManager.Current.GetCreate(scope.ControllerRef, cuRef, line);
          else
          {
            foreach (var item in ((WFC)GlobalContext.LookupManager.GlobalLookup["controllers"]).OfType<Item>())
              WatchingModel.Service.BreakpointManager.Current.GetCreate(item.GetRef(), cuRef, line);
          }
        }
      }),
      (WF)((x,element) => x != null && x.GetIsCall()) 
      );

    //Delete breakpoint
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    static IDefinitionChunk m_DeleteBreakpointCommandImplementation = ItemCommandDefinition.Create<FbdNode, object>(DebugCommands.DeleteBreakpoint,
      (CF)((x, element) =>
      {
        var arr = x.Graph.Get(FbdModelProperties.CodeExtent2NodeMap);
        var line = -1;
        if (arr != null)
        {
          var index = System.Array.LastIndexOf((System.Array)arr.Item2, x);
          if (index >= 0)
            line = arr.Item1[index] + 1;
        }
        if (line >= 0)
        {
          // This removes every current breakpoint of the graph on the computed line, whichever
          // controller owns it, so the per-controller copies made by insert all go together.
          var breakpoints = x.Graph.GetCurrentBreakpoints().Where(b => b.Line == line).ToArray();
          WatchingModel.Service.BreakpointManager.Current.RemoveRange(breakpoints);
        }
      }),
      (WF)((x,element) => x != null && x.GetIsCall())
      );

    //Toggle breakpoint
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    static IDefinitionChunk m_ToggleBreakpointCommandImplementation = ItemCommandDefinition.Create<FbdNode, object>(DebugCommands.ToggleBreakpoint,
      (CF)(async (x, element) =>
      {
        if (x.Get(FbdModelProperties.IsBreakpointNode))
          await x.Invoke(DebugCommands.DeleteBreakpoint);
        else
          await x.Invoke(DebugCommands.InsertBreakpoint);
      }),
      (WF)((x,element) => x != null && x.GetIsCall())
      );
  }
}
