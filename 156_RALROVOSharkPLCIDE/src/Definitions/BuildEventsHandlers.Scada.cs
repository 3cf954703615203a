/*
 * At every compilation start, on the UI thread, clears the errors and warnings of all data point
 * table template documents in the solution, so that each build starts with none on them.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.IO.Compression;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class BuildEventsHandlersScada
    {
        [EventSubscription]
        private static readonly IDisposable m_CompilationStartedEventSubscription = BuildEvents.CompilationStartedEvent.Subscribe(target =>
        {
            // Items whose document is not a DpTableTemplate are skipped.
            var dpTableTemplateList = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("dp_table_template").OfType<Item>().ToList();
            for (int i = 0; i < dpTableTemplateList.Count; i++)
            {
                var template = dpTableTemplateList[i].GetDocument() as DpTableTemplate;
                if (template != null)
                    template.ClearErrorsAndWarnings();
            }
        }, ThreadOption.UIThread);
    }
}
