// Stand-in for Prism v2's event aggregation (Microsoft.Practices.Composite.Events and
// .Presentation.Events): subscriptions held through (weak or strong) delegate references,
// published on the publisher's thread, a background thread or the UI dispatcher.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Microsoft.Practices.Composite
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}

namespace Microsoft.Practices.Composite.Events
{
    public interface IDelegateReference
    {
        Delegate Target { get; }
    }

    /// <summary>A delegate held strongly, or weakly through its target (static methods always strongly).</summary>
    public class DelegateReference : IDelegateReference
    {
        private readonly Delegate m_Delegate;
        private readonly WeakReference m_Weak;
        private readonly MethodInfo m_Method;
        private readonly Type m_DelegateType;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (@delegate == null) throw new ArgumentNullException("delegate");
            if (keepReferenceAlive || @delegate.Target == null)
                m_Delegate = @delegate;
            else
            {
                m_Weak = new WeakReference(@delegate.Target);
                m_Method = @delegate.Method;
                m_DelegateType = @delegate.GetType();
            }
        }

        public Delegate Target
        {
            get
            {
                if (m_Delegate != null) return m_Delegate;
                object target = m_Weak.Target;
                return target == null ? null : Delegate.CreateDelegate(m_DelegateType, target, m_Method);
            }
        }
    }

    public class SubscriptionToken : IEquatable<SubscriptionToken>
    {
        private readonly Guid m_Token = Guid.NewGuid();
        public bool Equals(SubscriptionToken other) { return other != null && m_Token == other.m_Token; }
        public override bool Equals(object obj) { return Equals(obj as SubscriptionToken); }
        public override int GetHashCode() { return m_Token.GetHashCode(); }
    }

    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }
        Action<object[]> GetExecutionStrategy();
    }

    public class EventSubscription<TPayload> : IEventSubscription
    {
        private readonly IDelegateReference m_ActionReference;
        private readonly IDelegateReference m_FilterReference;

        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
        {
            if (actionReference == null || !(actionReference.Target is Action<TPayload>))
                throw new ArgumentException("Invalid action reference", "actionReference");
            if (filterReference == null || !(filterReference.Target is Predicate<TPayload>))
                throw new ArgumentException("Invalid filter reference", "filterReference");
            m_ActionReference = actionReference;
            m_FilterReference = filterReference;
        }

        public Action<TPayload> Action { get { return (Action<TPayload>)m_ActionReference.Target; } }
        public Predicate<TPayload> Filter { get { return (Predicate<TPayload>)m_FilterReference.Target; } }
        public SubscriptionToken SubscriptionToken { get; set; }

        public virtual Action<object[]> GetExecutionStrategy()
        {
            Action<TPayload> action = Action;
            Predicate<TPayload> filter = Filter;
            if (action == null || filter == null) return null;
            return arguments =>
            {
                TPayload argument = default(TPayload);
                if (arguments != null && arguments.Length > 0 && arguments[0] != null)
                    argument = (TPayload)arguments[0];
                if (filter(argument))
                    InvokeAction(action, argument);
            };
        }

        public virtual void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            action(argument);
        }
    }

    public abstract class EventBase
    {
        private readonly List<IEventSubscription> m_Subscriptions = new List<IEventSubscription>();

        protected ICollection<IEventSubscription> Subscriptions { get { return m_Subscriptions; } }

        protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            eventSubscription.SubscriptionToken = new SubscriptionToken();
            lock (m_Subscriptions) m_Subscriptions.Add(eventSubscription);
            return eventSubscription.SubscriptionToken;
        }

        protected virtual void InternalPublish(params object[] arguments)
        {
            foreach (var strategy in PruneAndReturnStrategies())
                strategy(arguments);
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (m_Subscriptions)
            {
                var s = m_Subscriptions.FirstOrDefault(x => x.SubscriptionToken.Equals(token));
                if (s != null) m_Subscriptions.Remove(s);
            }
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (m_Subscriptions) return m_Subscriptions.Any(x => x.SubscriptionToken.Equals(token));
        }

        private List<Action<object[]>> PruneAndReturnStrategies()
        {
            var result = new List<Action<object[]>>();
            lock (m_Subscriptions)
            {
                for (int i = m_Subscriptions.Count - 1; i >= 0; i--)
                {
                    var strategy = m_Subscriptions[i].GetExecutionStrategy();
                    if (strategy == null) m_Subscriptions.RemoveAt(i);
                    else result.Insert(0, strategy);
                }
            }
            return result;
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase;
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public interface IDispatcherFacade
    {
        void BeginInvoke(Delegate method, object arg);
    }

    public class DefaultDispatcher : IDispatcherFacade
    {
        public void BeginInvoke(Delegate method, object arg)
        {
            if (Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(method, arg);
            else
                method.DynamicInvoke(arg);
        }
    }

    public class DispatcherEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        private readonly IDispatcherFacade m_Dispatcher;
        public DispatcherEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference, IDispatcherFacade dispatcher)
            : base(actionReference, filterReference) { m_Dispatcher = dispatcher; }
        public override void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            m_Dispatcher.BeginInvoke(action, argument);
        }
    }

    public class BackgroundEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        public BackgroundEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
            : base(actionReference, filterReference) { }
        public override void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            ThreadPool.QueueUserWorkItem(_ => action(argument));
        }
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private IDispatcherFacade m_UIDispatcher;
        private IDispatcherFacade UIDispatcher { get { return m_UIDispatcher ?? (m_UIDispatcher = new DefaultDispatcher()); } }

        public SubscriptionToken Subscribe(Action<TPayload> action) { return Subscribe(action, ThreadOption.PublisherThread); }
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) { return Subscribe(action, threadOption, false); }
        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) { return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive); }
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) { return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null); }

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            IDelegateReference filterReference = filter != null
                ? new DelegateReference(filter, keepSubscriberReferenceAlive)
                : new DelegateReference(new Predicate<TPayload>(_ => true), true);
            EventSubscription<TPayload> subscription;
            switch (threadOption)
            {
                case ThreadOption.BackgroundThread: subscription = new BackgroundEventSubscription<TPayload>(actionReference, filterReference); break;
                case ThreadOption.UIThread: subscription = new DispatcherEventSubscription<TPayload>(actionReference, filterReference, UIDispatcher); break;
                default: subscription = new EventSubscription<TPayload>(actionReference, filterReference); break;
            }
            return InternalSubscribe(subscription);
        }

        public virtual void Publish(TPayload payload) { InternalPublish(payload); }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
            {
                var s = Subscriptions.OfType<EventSubscription<TPayload>>().FirstOrDefault(x => x.Action == subscriber);
                if (s != null) Subscriptions.Remove(s);
            }
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (Subscriptions) return Subscriptions.OfType<EventSubscription<TPayload>>().Any(x => x.Action == subscriber);
        }
    }
}
