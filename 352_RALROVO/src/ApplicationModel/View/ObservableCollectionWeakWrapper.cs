/*
 * Replaces the wrapper's attach and detach steps so that it subscribes through the WPF weak event
 * managers instead of direct events, and the wrapped collection holds no strong reference to the
 * wrapper. Collection-change handlers are adapted to the generic EventHandler type the manager
 * takes. Property changes are routed to the base OnPropertyChanged, which re-raises them with the
 * wrapper as sender.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// An observable wrapper that listens to the wrapped collection through weak events, so the
    /// wrapped (model) collection does not keep the wrapper (a view's children) alive.
    /// </summary>
    public class ObservableCollectionWeakWrapper<T> : ObservableCollectionWrapper<T>
    {
        /// <summary>
        /// One adapter per handler, created on first use and then reused, so that Detach hands the
        /// manager the very instance that Attach registered.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<NotifyCollectionChangedEventHandler, System.EventHandler<NotifyCollectionChangedEventArgs>> m_WeakHandlers =
            new System.Collections.Generic.Dictionary<NotifyCollectionChangedEventHandler, System.EventHandler<NotifyCollectionChangedEventArgs>>();

        private System.EventHandler<NotifyCollectionChangedEventArgs> WeakHandler(NotifyCollectionChangedEventHandler handler)
        {
            System.EventHandler<NotifyCollectionChangedEventArgs> weak;
            if (!m_WeakHandlers.TryGetValue(handler, out weak))
                m_WeakHandlers[handler] = weak = new System.EventHandler<NotifyCollectionChangedEventArgs>(handler);
            return weak;
        }

        protected override void Attach(INotifyCollectionChanged wrapped, NotifyCollectionChangedEventHandler handler)
        {
            CollectionChangedEventManager.AddHandler(wrapped, WeakHandler(handler));
        }

        protected override void Detach(INotifyCollectionChanged wrapped, NotifyCollectionChangedEventHandler handler)
        {
            CollectionChangedEventManager.RemoveHandler(wrapped, WeakHandler(handler));
        }

        protected override void Attach(INotifyPropertyChanged wrapped)
        {
            // An empty property name subscribes to changes of every property.
            PropertyChangedEventManager.AddHandler(wrapped, OnWrappedPropertyChanged, string.Empty);
        }

        protected override void Detach(INotifyPropertyChanged wrapped)
        {
            PropertyChangedEventManager.RemoveHandler(wrapped, OnWrappedPropertyChanged, string.Empty);
        }

        private void OnWrappedPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            OnPropertyChanged(sender, args);
        }
    }
}
