/*
 * Keeps each ST document's error anchors in step with build output. ProcessAndSend handles raw
 * trace entries on the UI thread and adds an anchor at the entry's line and column to that
 * document's Errors. It handles only entries whose sub-items include an ST code unit. When
 * compilation starts, CleanupErrors empties Errors for every ST document in the compiled projects,
 * so anchors from an earlier build do not pile up.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;


namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class TraceEventHandlersTextEditor
    {
        [EventSubscription]
        public static readonly System.IDisposable ProcessAndSend = ApplicationEvents.TraceRawEvent.Subscribe(
            (_trace) =>
            {
                // The subscription filter below ensures this cast succeeds and that an ST Item
                // exists among the sub-items.
                var trace = ((TraceEntry<CommonTraceEntryContent>)_trace).Content;
                var st = ((StDocument)(trace.SubItems.FirstOrDefault(t => t.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st") as Item).GetDocument());
                try
                {
                    if (trace.Line > st.Document.LineCount)
                        return;
                    if (trace.Line < 1)
                        return;
                    var offset = st.Document.GetOffset(trace.Line, trace.Column);
                    st.Errors.Add(st.Document.CreateAnchor(offset));
                }
                catch (ArgumentOutOfRangeException) { }
            },
            ThreadOption.UIThread,
            trace => trace is TraceEntry<CommonTraceEntryContent> && ((TraceEntry<CommonTraceEntryContent>)trace).Content.SubItems.FirstOrDefault(t => t.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st") is Item
            );

        [EventSubscription]
        public static readonly System.IDisposable CleanupErrors = BuildEvents.CompilationStartedEvent.Subscribe(
            (projects) =>
            {
                // Walks every codeunit descendant of each project and keeps those whose document
                // is an StDocument; units of other languages are skipped.
                var compiled_docs = from project in projects
                                    from project_cu in project.Descendants().WhereIsItem("codeunit")
                                    let doc = project_cu.Get(BaseProperties.DocumentProperty)
                                    where doc is StDocument
                                    let js_doc = doc as StDocument
                                    select js_doc;
                
                // Clearing runs on the UI thread, the same thread on which ProcessAndSend adds
                // anchors.
                foreach (var doc in compiled_docs)
                    doc.Errors.Clear();
            },
            ThreadOption.UIThread);
    }
}
