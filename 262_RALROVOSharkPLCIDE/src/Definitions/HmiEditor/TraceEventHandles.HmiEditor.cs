/*
 * Hooks two application events for the HMI editor. Raw trace entries reach DoMoreStuff on the UI
 * thread only when Filter finds a common-content entry with items matched by "hmi_text_template".
 * Every compilation start makes the template manager fetch its templates.
 */
using System.Linq;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    static class TraceEventHandlesHmiEditor
    {
        [EventSubscription]
        public static readonly System.IDisposable ProcessAndSend = ApplicationEvents.TraceRawEvent.Subscribe(_trace => DoMoreStuff(_trace),
            ThreadOption.UIThread, trace => Filter(trace));

        [EventSubscription]
        public readonly static System.IDisposable CleanupErrors = BuildEvents.CompilationStartedEvent.Subscribe(projects => DoStuff(projects),
            ThreadOption.UIThread, null);

        private static void DoMoreStuff(TraceEntry _trace)
        {
            foreach (var item in ((_trace as TraceEntry<CommonTraceEntryContent>).Content.SubItems.OfType<Item>().WhereIsItem("hmi_text_template")))
            {
            }
        }

        private static bool Filter(TraceEntry trace)
        {
            var typed = trace as TraceEntry<CommonTraceEntryContent>;
            // Null SubItems, or a trace with another content type, returns false.
            if (typed != null && typed.Content.SubItems != null && typed.Content.SubItems.OfType<Item>().WhereIsItem("hmi_text_template").Any())
                return true;
            return false;
        }

        private static void DoStuff(Item[] projects)
        {
            // The projects array is not read, so any compilation start triggers this call.
            HmiTextTemplateManager.Current.GetTemplates();
        }
    }
}
