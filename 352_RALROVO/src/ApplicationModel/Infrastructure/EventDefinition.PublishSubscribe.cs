using System;
using System.Runtime.CompilerServices;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.ApplicationModel.Infrastructure {

    public sealed partial class EventDefinition<T> {
        /// <summary>Publishes the payload to the event's subscribers (see Event.Publish).</summary>
        public void Publish(T payload) {
            Event.Publish(payload);
        }

        /// <summary>Subscribes the action; disposing the result unsubscribes it.</summary>
        public IDisposable Subscribe(Action<T> action, ThreadOption threadOption = ThreadOption.PublisherThread, Predicate<T> filter = null,
            [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) {
            return Subscribe(null, action, threadOption, filter, file, line);
        }

        /// <summary>Subscribes the action under the given id; disposing the result unsubscribes it.</summary>
        public IDisposable Subscribe(string id, Action<T> action, ThreadOption threadOption = ThreadOption.PublisherThread, Predicate<T> filter = null,
            [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) {
            return EventFactory.CreateSubscription(this, id, action, threadOption, filter, false, file, line).Build();
        }
    }
}
