using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Keyed delayed actions on the calling (UI) thread (written from its callers, the IDE
    /// modules' views refreshing sorted and filtered collection views): an action added under a
    /// key runs once the delay has passed without another action added under that key; a later
    /// one replaces the pending action and starts the delay again, so a burst of changes gives one
    /// refresh.
    /// </summary>
    public static class DelayedAction
    {
        private static readonly Dictionary<string, DispatcherTimer> m_Pending = new Dictionary<string, DispatcherTimer>();

        public static void Add(string key, int delayMilliseconds, Action action)
        {
            lock (m_Pending)
            {
                DispatcherTimer previous;
                if (m_Pending.TryGetValue(key, out previous))
                    previous.Stop();
                var timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(delayMilliseconds),
                };
                timer.Tick += (sender, args) =>
                {
                    timer.Stop();
                    lock (m_Pending)
                    {
                        DispatcherTimer current;
                        if (m_Pending.TryGetValue(key, out current) && current == timer)
                            m_Pending.Remove(key);
                    }
                    action();
                };
                m_Pending[key] = timer;
                timer.Start();
            }
        }
    }

    /// <summary>
    /// The delayed refresh of a collection view (one refresh for a burst of changes); of any
    /// collection view (424's table import refreshes the default view it gets as an ICollectionView).
    /// </summary>
    public static class CollectionViewDelayedRefreshExtensions
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.ComponentModel.ICollectionView, string> m_Keys =
            new System.Runtime.CompilerServices.ConditionalWeakTable<System.ComponentModel.ICollectionView, string>();

        public static void DelayedRefresh(this System.ComponentModel.ICollectionView view, int delayMilliseconds)
        {
            var key = m_Keys.GetValue(view, v => "CollectionView.Refresh." + Guid.NewGuid());
            DelayedAction.Add(key, delayMilliseconds, view.Refresh);
        }
    }
}
