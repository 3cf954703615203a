/*
 * Runs on a background thread for each raw trace whose sub-items include an "fbd" code unit, and
 * links the trace to a diagram node. The node comes from the trace's stored node or, failing that,
 * from the same extent lookup that FindIncidentNode uses. When a node is found, it is stored on
 * the trace as a weak key and its error flags are set. Traces left without a node, and "invalid
 * implicit cast" messages, are discarded. Each kept trace is tagged with its code unit, so
 * FindIncidentNode later takes its stored-value branch.
 */
using System;
using RALROVO.Core.Extensions;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.Core.Logging;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class TraceEventHandlersFbdEditor
    {
        [EventSubscription]
        public static readonly IDisposable ProcessAndSend = ApplicationEvents.TraceRawEvent.Subscribe(_trace =>
        {
            // The subscription filter at the end has already checked both this cast and that an
            // fbd Item exists among the sub-items.
            var trace = (_trace as TraceEntry<CommonTraceEntryContent>).Content;

            var codeUnit = (((IEnumerable<object>)trace.SubItems))
                .FirstOrDefault(t => t.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "fbd") as Item;

            var codeExtent2NodeMap = ((FbdGraph)codeUnit.GetDocument()).Get(FbdModelProperties.CodeExtent2NodeMap);
            var node = trace.Get(FbdModelProperties.AssociatedNode).Target;
            if (node == null && codeExtent2NodeMap != null)
            {
                // Exact start-line hits use their own index, and misses use the extent just before
                // the insertion point; lines before the first extent leave node null.
                var line = Array.BinarySearch(codeExtent2NodeMap.Item1, trace.Line);
                if (line >= 0)
                {
                    node = codeExtent2NodeMap.Item2[line].Target;
                }
                else if (line < 0 && ~line >= 1)
                {
                    node = codeExtent2NodeMap.Item2[~line - 1].Target;
                }
            }

            if (node == null)
            {
                // A trace with no node survives only when its Code has a bit set in at least one
                // of these four masks.
                if ((trace.Code & 268435456) <= 0 && (trace.Code & 536870912) <= 0 && (trace.Code & 1048576) <= 0 && (trace.Code & 6291456) <= 0)
                {
                    _trace.Discard();
                }
            }
            else if (trace.Message.Contains("invalid implicit cast"))
                _trace.Discard();
            else
            {
                // Storing the node lets FindIncidentNode return it directly, and the two flags
                // mark the node as erroneous.
                trace.Set(FbdModelProperties.AssociatedNode, DefferedExtensions.AsWeakKey(node));
                node.Set(FbdModelProperties.ErrorSignaled, true);
                node.Set(FbdModelProperties.HasError, true);
            }

            // Only surviving traces get the code unit reference.
            if (!_trace.IsDiscarded)
                trace.Set(FbdModelProperties.AssociatedCodeUnit, codeUnit.GetRef());

        }, ThreadOption.BackgroundThread, trace => trace is TraceEntry<CommonTraceEntryContent>
            && (((IEnumerable<object>)((TraceEntry<CommonTraceEntryContent>)trace).Content.SubItems))
                .FirstOrDefault(t => t.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "fbd") is Item);
    }
}
