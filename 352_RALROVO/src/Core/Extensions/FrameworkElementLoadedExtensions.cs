using System;
using System.Windows;

namespace RALROVO.Core.Extensions
{
    public static class FrameworkElementLoadedExtensions
    {
        /// <summary>Handles the element's Loaded event (weakly) until the returned subscription is disposed.</summary>
        public static IDisposable AddOnLoadedSubscription(this FrameworkElement element, RoutedEventHandler handler)
        {
            FrameworkElementLoadedWeakEventManager.AddHandler(element, handler);
            return new Subscription(() => FrameworkElementLoadedWeakEventManager.RemoveHandler(element, handler));
        }

        private sealed class Subscription : IDisposable
        {
            private Action m_Remove;
            public Subscription(Action remove) { m_Remove = remove; }
            public void Dispose()
            {
                var remove = m_Remove;
                m_Remove = null;
                if (remove != null) remove();
            }
        }
    }
}
