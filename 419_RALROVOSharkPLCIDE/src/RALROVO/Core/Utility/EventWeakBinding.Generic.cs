using System;
using System.Windows;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// An event subscription through a WPF weak event manager (written from its caller,
    /// AvalonEditExtensions): the binding is made once with the manager's add/remove listener calls,
    /// Create subscribes a handler to one source; disposing the result unsubscribes it.
    /// </summary>
    public sealed class EventWeakBinding<TSource, TArgs>
        where TSource : class
        where TArgs : EventArgs
    {
        private readonly Action<TSource, IWeakEventListener> m_AddListener;
        private readonly Action<TSource, IWeakEventListener> m_RemoveListener;

        public EventWeakBinding(Action<TSource, IWeakEventListener> addListener, Action<TSource, IWeakEventListener> removeListener)
        {
            m_AddListener = addListener;
            m_RemoveListener = removeListener;
        }

        public IDisposable Create(TSource source, Action<TSource, TArgs> handler)
        {
            return new Listener(this, source, handler);
        }

        private sealed class Listener : IWeakEventListener, IDisposable
        {
            private readonly EventWeakBinding<TSource, TArgs> m_Binding;
            private TSource m_Source;
            private readonly Action<TSource, TArgs> m_Handler;

            public Listener(EventWeakBinding<TSource, TArgs> binding, TSource source, Action<TSource, TArgs> handler)
            {
                m_Binding = binding;
                m_Source = source;
                m_Handler = handler;
                m_Binding.m_AddListener(source, this);
            }

            public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
            {
                m_Handler((TSource)sender, (TArgs)e);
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
