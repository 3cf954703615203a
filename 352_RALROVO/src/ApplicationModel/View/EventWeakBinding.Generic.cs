using System;
using System.Windows;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// A weak subscription to one event of TSource through its weak event manager (given as its
    /// add/remove-listener calls): the source does not keep the handler alive; the subscription
    /// lasts while the object Create returns is kept and ends when it is disposed.
    /// </summary>
    public sealed class EventWeakBinding<TSource, TEventArgs>
        where TSource : class
        where TEventArgs : EventArgs
    {
        private readonly Action<TSource, IWeakEventListener> m_AddListener;
        private readonly Action<TSource, IWeakEventListener> m_RemoveListener;

        public EventWeakBinding(Action<TSource, IWeakEventListener> addListener, Action<TSource, IWeakEventListener> removeListener)
        {
            m_AddListener = addListener ?? throw new ArgumentNullException(nameof(addListener));
            m_RemoveListener = removeListener ?? throw new ArgumentNullException(nameof(removeListener));
        }

        /// <summary>Calls the handler with the source and the event's arguments each time the event is raised.</summary>
        public IDisposable Create(TSource source, Action<TSource, TEventArgs> handler)
        {
            return new Listener(this, source, handler);
        }

        private sealed class Listener : IWeakEventListener, IDisposable
        {
            private readonly EventWeakBinding<TSource, TEventArgs> m_Binding;
            private readonly Action<TSource, TEventArgs> m_Handler;
            private TSource m_Source;

            public Listener(EventWeakBinding<TSource, TEventArgs> binding, TSource source, Action<TSource, TEventArgs> handler)
            {
                m_Binding = binding;
                m_Handler = handler;
                m_Source = source;
                binding.m_AddListener(source, this);
            }

            bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
            {
                m_Handler((TSource)sender, (TEventArgs)e);
                return true;
            }

            public void Dispose()
            {
                var source = m_Source;
                m_Source = null;
                if (source != null)
                    m_Binding.m_RemoveListener(source, this);
            }
        }
    }
}
