using System;
using System.Windows;

namespace RALROVO.Core.Extensions
{
    public static class FrameworkElementLoadedExtensions
    {
        /// <summary>
        /// Handles the element's Loaded event (weakly) until the returned subscription is disposed;
        /// the handler gets the element as its sender.
        /// </summary>
        public static IDisposable AddOnLoadedSubscription<T>(this T element, Action<T, RoutedEventArgs> handler) where T : FrameworkElement
        {
            RoutedEventHandler routed = (sender, args) => handler((T)sender, args);
            FrameworkElementLoadedWeakEventManager.AddHandler(element, routed);
            return new Subscription(() => FrameworkElementLoadedWeakEventManager.RemoveHandler(element, routed));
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
