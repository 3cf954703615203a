/*
 * Keeps the error flags on function block diagram nodes in step with compilation, handling both
 * events on a background thread. Both handlers gather the documents of every fbd code unit among
 * the compiled projects' descendants and cast each one to FbdGraph. Compilation start clears
 * ErrorSignaled on every node. Compilation end copies ErrorSignaled into HasError, so HasError
 * reflects only what was signalled during the latest build.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using Microsoft.Practices.Composite.Presentation.Events;
using static RALROVO.Core.Extensions.EventExtensions;
using static RALROVO.Core.Extensions.ItemPropertyExtensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class CodeModelEventHandlersDebugFbdEditor
    {
        [EventSubscription]
        static readonly System.IDisposable UpdateAfterCompile = BuildEvents.CompilationFinishedEvent.Subscribe((Item[] projects) =>
        {
            var allLocals = projects.SelectMany(p => (IEnumerable<object>)p.Descendants())
                                    .WhereIsItem("codeunit")
                                    .Where(cu => cu.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "fbd")
                                    .Select(cu => (FbdGraph)((Item)cu).GetDocument())
                                    .ToArray();
            // HasError changes only here, so a node flagged during compilation shows its error
            // once the build finishes, and a node with no signal has its earlier error cleared.
            foreach (var fbd in allLocals)
                foreach (var node in fbd.Nodes)
                    node.Set(FbdModelProperties.HasError, node.Get(FbdModelProperties.ErrorSignaled));
        }, ThreadOption.BackgroundThread);

        [EventSubscription]
        static readonly System.IDisposable UpdateAfterCompile2 = BuildEvents.CompilationStartedEvent.Subscribe((Item[] projects) =>
        {
            var allLocals = projects.SelectMany(p => (IEnumerable<object>)p.Descendants())
                                    .WhereIsItem("codeunit")
                                    .Where(cu => cu.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "fbd")
                                    .Select(cu => (FbdGraph)((Item)cu).GetDocument())
                                    .ToArray();
            foreach (var fbd in allLocals)
                foreach (var node in fbd.Nodes)
                    FbdModelProperties.ErrorSignaled.Set(node, false);
        }, ThreadOption.BackgroundThread);
    }
}
