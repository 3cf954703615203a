using System;
using System.Threading.Tasks;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Publishing to and subscribing on the application's events; a subscription lasts until the
    /// returned object is disposed.
    /// </summary>
    public static class EventExtensions
    {
        public static IDisposable Subscribe<T>(this EventDefinition<T> @event, Action<T> action, ThreadOption threadOption = ThreadOption.PublisherThread, Predicate<T> matchPredicate = null)
        {
            var target = @event.Event;
            var token = target.Subscribe(action, threadOption, true, matchPredicate);
            return new ActionDisposable(() => target.Unsubscribe(token));
        }

        /// <summary>The form with the filter first (419's rules subscribe this way).</summary>
        public static IDisposable Subscribe<T>(this EventDefinition<T> @event, Predicate<T> matchPredicate, Action<T> action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            return @event.Subscribe(action, threadOption, matchPredicate);
        }

        public static void Publish<T>(this EventDefinition<T> @event, T payload)
        {
            @event.Event.Publish(payload);
        }

        public static void Publish<T1, T2>(this EventDefinition<(T1, T2)> @event, T1 item1, T2 item2)
        {
            @event.Event.Publish((item1, item2));
        }

        /// <summary>Completes with the next payload published.</summary>
        public static Task<T> WaitOneAsync<T>(this EventDefinition<T> @event)
        {
            var completion = new TaskCompletionSource<T>();
            IDisposable subscription = null;
            subscription = @event.Subscribe(x =>
            {
                if (completion.TrySetResult(x) && subscription != null)
                    subscription.Dispose();
            });
            if (completion.Task.IsCompleted)
                subscription.Dispose();
            return completion.Task;
        }

        /// <summary>Publishes and completes when the handlers started by the publication have ended.</summary>
        public static async Task PublishAsync<T>(this EventDefinition<T> @event, T payload)
        {
            var context = @event.Event.PublishGetContext(payload);
            await context.Task;
        }
    }
}
