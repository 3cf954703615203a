/*
 * Extends the Composite Application Library event so that publishing and handling carry activity
 * contexts. Each publish runs inside a new EventContext. Background-thread and UI-thread
 * subscriptions capture the innermost event context and the supporting current contexts on the
 * publishing thread. They restore these around the handler on the thread that runs it.
 * Publisher-thread subscriptions use the library's plain subscription and run the handler inline
 * during the publish.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.Core.Logging;
using Microsoft.Practices.Composite.Events;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure {
    class Event<TPayload> : CompositePresentationEvent<TPayload>
    {
        internal static readonly RalrovoTraceSource m_HandlerTrace = TraceManager.Get("event", "handler", "statistics", "debug");
        internal static readonly RalrovoTraceSource m_RaiseTrace = TraceManager.Get(typeof(Event<TPayload>), "event", "debug");

        /// <summary>
        /// Sends every publish through PublishGetContext, so handlers are invoked while an
        /// EventContext exists.
        /// </summary>
        public override void Publish(TPayload payload) {
            PublishGetContext(payload);
        }

        public EventContext PublishGetContext(TPayload payload) {
            // The using block disposes ctx on the way out, so the caller receives the context
            // after it has been disposed.
            using (EventContext ctx = new EventContext()) {
                base.Publish(payload);
                return ctx;
            }
        }

        IDispatcherFacade uiDispatcher;
        private IDispatcherFacade UIDispatcher
        {
            // Created on the first UI-thread subscription and reused afterwards.
            get { return uiDispatcher ?? (uiDispatcher = new DefaultDispatcher()); }
        }

        public override SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            IDelegateReference filterReference;

            // Without a filter every payload passes. That default predicate is held strongly
            // because nothing else keeps it alive.
            if (filter != null)
                filterReference = new DelegateReference(filter, keepSubscriberReferenceAlive);
            else
                filterReference = new DelegateReference(new Predicate<TPayload>(a => true), true);

            Microsoft.Practices.Composite.Events.EventSubscription<TPayload> eventSubscription;
            // Only BackgroundThread and UIThread get context-restoring subscriptions; every other
            // option uses the library's plain subscription.
            switch (threadOption) {
                case ThreadOption.PublisherThread:
                    eventSubscription = new Microsoft.Practices.Composite.Events.EventSubscription<TPayload>(actionReference, filterReference);
                    break;
                case ThreadOption.BackgroundThread:
                    eventSubscription = new ContextBackgroundEventSubscription<TPayload>(actionReference, filterReference);
                    break;
                case ThreadOption.UIThread:
                    eventSubscription = new ContextDispatcherEventSubscription<TPayload>(actionReference, filterReference, UIDispatcher);
                    break;
                default:
                    eventSubscription = new Microsoft.Practices.Composite.Events.EventSubscription<TPayload>(actionReference, filterReference);
                    break;
            }
            return InternalSubscribe(eventSubscription);
        }
    }

    class ContextBackgroundEventSubscription<TPayload> : Microsoft.Practices.Composite.Events.EventSubscription<TPayload> {
        public ContextBackgroundEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
          : base(actionReference, filterReference) { }

        public override void InvokeAction(Action<TPayload> action, TPayload argument) {
            // Captured on the publishing thread before hand-off, because the handler runs
            // elsewhere. The supporting contexts become current first, and the innermost
            // EventContext is then added on top of them.
            var evnt = new ActivityContextBase[] { ActivityContext.Capture(EventContext.CurrentInnermost) };
            var ctxs = ActivityContext.CaptureSupporting(ActivityContext.Current);

            Action<TPayload> contextAction = aa => {
                using (ActivityContext.MakeCurrent(ctxs))
                using (ctxs.ToDisposable())
                using (ActivityContext.AddToCurrent(evnt))
                using (evnt.ToDisposable()) {
                    action(aa);
                }
            };
            // Each invocation gets its own BackgroundWorker, so handlers for separate publishes
            // can run at the same time.
            var worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) => {
                contextAction((TPayload)e.Argument);
            };
            worker.RunWorkerAsync(argument);
        }
    }

    class ContextDispatcherEventSubscription<TPayload> : DispatcherEventSubscription<TPayload> {
        public ContextDispatcherEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference, IDispatcherFacade dispatcher)
          : base(actionReference, filterReference, dispatcher) { }

        public override void InvokeAction(Action<TPayload> action, TPayload argument) {
            var evnt = new ActivityContextBase[] { ActivityContext.Capture(EventContext.CurrentInnermost) };
            var ctxs = ActivityContext.CaptureSupporting(ActivityContext.Current);

            Action<TPayload> contextAction = aa => {
                using(ActivityContext.MakeCurrent(ctxs))
                using (ctxs.ToDisposable())
                using(ActivityContext.AddToCurrent(evnt))
                using (evnt.ToDisposable())
                {
                    action(aa);
                }
            };
            // Posts to GlobalContext.UIContext instead of using the dispatcher passed to the base
            // constructor.
            GlobalContext.UIContext.Post((aa) => {
                contextAction((TPayload)aa);
            }, argument);
        }
    }
}
