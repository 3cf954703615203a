/*
 * Forwards a wrapped collection's change notifications to the handler on a chosen
 * SynchronizationContext. Attach wraps the handler in a lambda that calls it inline when already
 * on that context and posts it to the context otherwise. Detach unsubscribes that same lambda.
 */
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Threading;


namespace RALROVO.Core.Collections
{
    public class ObservableCollectionContextWrapper<T> : ObservableCollectionWrapper<T>
    {
        /// <summary>
        /// Null when the wrapper is built on a thread with no current context; the handler is then
        /// called inline on whatever thread raised the change.
        /// </summary>
        SynchronizationContext m_TargetContext;

        NotifyCollectionChangedEventHandler m_ContextWrapper;

        public ObservableCollectionContextWrapper()
        {
            // remember context should be used
            m_TargetContext = SynchronizationContext.Current;
        }

        public ObservableCollectionContextWrapper(SynchronizationContext context)
        {
           m_TargetContext = context;
        }

        protected override void Attach(INotifyCollectionChanged wrapped, NotifyCollectionChangedEventHandler handler)
        {
            m_ContextWrapper = (s, args) =>
            {
                if (m_TargetContext == SynchronizationContext.Current)
                    handler(s, args);
                else if (m_TargetContext != null)
                    m_TargetContext.Post(_ => handler(s, args), null);
                else
                    handler(s, args);
            };

            base.Attach(wrapped, m_ContextWrapper);
        }

        protected override void Detach(INotifyCollectionChanged wrapped, NotifyCollectionChangedEventHandler handler)
        {
            base.Detach(wrapped, m_ContextWrapper);
        }
    }
}
