/*
 * Links event definitions to lazily created events and builds subscriptions whose Subscribe call
 * is put off until later. EventFactory wraps the arguments in a factory. EventSubscription.Build
 * runs that factory and returns a disposable that unsubscribes.
 */
using System;
using System.Runtime.CompilerServices;
using RALROVO.Core.Logging;
using RALROVO.Core.Utility;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.ApplicationModel.Infrastructure {

    public sealed partial class EventDefinition<T> {
        internal Event<T> Event {
            get { return m_Event.Value; }
        }
        /// <summary>
        /// PublicationOnly lets racing threads each construct an Event&lt;T&gt;, but every caller
        /// gets the single instance stored first.
        /// </summary>
        private readonly Lazy<Event<T>> m_Event = new Lazy<Event<T>>(() => new Event<T>(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }

    public class EventSubscription {
        private Func<SubscriptionToken> m_SubscriptionFactory;

        /// <summary>
        /// Subscribes again on each call. The disposable reads m_Token only when it is disposed, so
        /// it removes the token from the latest Build.
        /// </summary>
        internal IDisposable Build() {
            m_Token = m_SubscriptionFactory();
            return new ActionDisposable(() => m_Event.Unsubscribe(m_Token));
        }
        private SubscriptionToken m_Token;
        private EventBase m_Event;
        internal EventSubscription(EventBase @event, Func<SubscriptionToken> subscriptionFactory) {
            m_Event = @event;
            m_SubscriptionFactory = subscriptionFactory;
        }

    }

    public static class EventFactory {
        public static EventSubscription CreateSubscription<T>(
            EventDefinition<T> @event,
            string id,
            Action<T> action,
            ThreadOption threadOption = ThreadOption.PublisherThread,
            Predicate<T> filter = null,
            bool keepSubscriberReferenceAlive = false, [CallerFilePath]string file = "", [CallerLineNumber]int line = 0) {
            // Nothing subscribes until Build invokes this factory.
            return new EventSubscription(@event.Event, () => {
                id = id ?? Guid.NewGuid().ToString();
                return @event.Event.Subscribe(action, threadOption, true, filter);
            });
        }
    }
}
