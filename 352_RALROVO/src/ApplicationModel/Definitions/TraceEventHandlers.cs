/*
 * Republishes each raw trace event as a trace event once the innermost event context completes,
 * dropping events marked discarded by then.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.ApplicationModel.Definitions
{
    static class TraceEventHandlers
    {
        [EventSubscription]
        public readonly static IDisposable ProcessAndSend = ApplicationEvents.TraceRawEvent.Subscribe(async x => {
            await EventContext.CurrentInnermost;
            // Checked only after the await, so a discard set while that context was still running
            // is honoured.
            if (x.IsDiscarded)
                return;
            ApplicationEvents.TraceEvent.Publish(x);
        });
    }
}
