/*
 * Holds back a piece of work while certain activity contexts are running, and releases it when
 * they end. A subclass registers context types with TrackContext. Each type gets a tracker that
 * remembers the current context of that type and subscribes to its Disposing event.
 * ProceedWhenPossible refreshes every tracker. It sends the work to ExecuteInvalidated when a
 * tracked context was replaced, and runs Execute(null) at once when no tracker holds a context.
 * Otherwise the Disposing handler runs Execute later. Lower priority numbers win. Two subclasses
 * carry the pending work: a single baggage value, or keyed lists selected by a bitmask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Core
{
    public abstract class ContextFloodgate
    {
        /// <summary>
        /// Trackers in registration order; the count also supplies the default priority.
        /// </summary>
        List<IFloodgateContextTracker> trackedContexts;

        /// <summary>
        /// Called from ProceedWhenPossible with the highest-priority tracker whose context was just
        /// replaced, provided no tracker with a smaller priority number is in progress.
        /// </summary>
        protected abstract void ExecuteInvalidated(IFloodgateContextTracker tracker);

        /// <summary>
        /// Called with null when nothing blocks the work at once, or with the tracker whose context
        /// is disposing once CanExecute allows it.
        /// </summary>
        protected abstract void Execute(IFloodgateContextTracker tracker);

        public ContextFloodgate()
        {
            trackedContexts = new List<IFloodgateContextTracker>();
        }

        /// <summary>
        /// Without an explicit priority the tracker gets its 1-based position, so tracking A and
        /// then B gives A priority 1 and B priority 2. Equal priorities never block each other,
        /// because CanExecute uses a strict less-than.
        /// </summary>
        public void TrackContext<TContext>(object activityObject = null, int? priority = null) where TContext : ActivityContextBase
        {
            if (priority == null)
                priority = trackedContexts.Count + 1;
            trackedContexts.Add(new FloodgateContextTracker<TContext>(this, activityObject, priority.Value));
        }

        /// <summary>
        /// Reached from a tracker's Disposing handler, so a disposing context runs the work only
        /// when no more urgent context is still open.
        /// </summary>
        protected virtual void TryExecute(IFloodgateContextTracker tracker)
        {
            if (CanExecute(tracker))
            {
                Execute(tracker);
            }
        }

        /// <summary>
        /// With A at priority 1 in progress, work for B at 2 is refused, but work for A may run
        /// while B is in progress; a tracker never blocks itself.
        /// </summary>
        protected virtual bool CanExecute(IFloodgateContextTracker tracker)
        {
            if (GetContextsInProgress().Any(prog => prog.Priority < tracker.Priority))
            {
                return false;
            }
            return true;
        }

        protected void ProceedWhenPossible()
        {
            // ToList enumerates every tracker, so UpdateContexts runs on all of them even though
            // only those reporting a replaced context are kept.
            var contextsToCheckFirst = trackedContexts.Where(tracker => tracker.UpdateContexts()).ToList();

            if (contextsToCheckFirst.Any())
            {
                // Only one changed tracker is handled per call: the one with the smallest priority
                // number.
                var mostPriortiyContextToCheckFirst = contextsToCheckFirst.OrderBy(tracker => tracker.Priority).First();

                if (CanExecute(mostPriortiyContextToCheckFirst))
                {
                    // Returning here skips the immediate Execute(null) path.
                    ExecuteInvalidated(mostPriortiyContextToCheckFirst);
                    return;
                }
            }

            // Despite its name, this stays true only when none of the unchanged trackers holds a
            // context; any open context leaves the work to a later Disposing callback.
            bool registered = true;
            var rest = trackedContexts.Except(contextsToCheckFirst);
            foreach (var tracker in rest)
            {
                // IsRegistered may also attach the Disposing handler, so the loop visits every
                // remaining tracker rather than stopping at the first open context.
                if (tracker.IsRegistered())
                {
                    registered = false;
                }
            }

            if (registered)
            {
                Execute(null);
            }
        }

        protected IFloodgateContextTracker[] GetContextsInProgress()
        {
            return trackedContexts.Where(tracker => tracker.InProgress).ToArray();
        }

        protected interface IFloodgateContextTracker
        {
            int Priority { get; }

            bool InProgress { get; }

            bool UpdateContexts();
            bool IsRegistered();
        }

        /// <summary>
        /// Watches the current context of one type, remembers the instance it has seen, and reports
        /// when that instance is replaced or disposed.
        /// </summary>
        protected class FloodgateContextTracker<TContext> : IFloodgateContextTracker where TContext : ActivityContextBase
        {
            ContextFloodgate m_Parent;

            TContext m_storedContext;

            /// <summary>
            /// Held weakly so the tracker does not keep the activity object alive; it serves only
            /// to look up a KeyedSingletonActivityContext.
            /// </summary>
            WeakReferenceKey<object> m_ActivityObjectRef;

            /// <summary>
            /// False before any context is stored, true once the handler was attached on first
            /// sight, null after the stored context was replaced or disposed.
            /// </summary>
            bool? m_IsRegistered;

            int m_Priority;

            public FloodgateContextTracker(ContextFloodgate parent, object activityObject, int priority)
            {
                m_Priority = priority;
                m_Parent = parent;
                if (activityObject != null)
                    m_ActivityObjectRef = DefferedExtensions.AsWeakKey(activityObject);
                m_IsRegistered = false;
            }

            public int Priority
            {
                get { return m_Priority; }
            }

            public bool InProgress
            {
                get
                {
                    return m_storedContext != null;
                }
            }

            /// <summary>
            /// When TContext is exactly KeyedSingletonActivityContext and the activity object is
            /// alive, the context is looked up by that object, giving null if none exists;
            /// otherwise the ambient current context of TContext is used.
            /// </summary>
            private TContext GetCurrentContext()
            {
                if (typeof(KeyedSingletonActivityContext) == typeof(TContext) && m_ActivityObjectRef.IsAlive)
                {
                    KeyedSingletonActivityContext context;
                    if (KeyedSingletonActivityContext.TryGet(m_ActivityObjectRef.Target, out context))
                    {
                        return context as TContext;
                    }
                    return null;
                }
                return ActivityContext.GetCurrent<TContext>();
            }

            /// <summary>
            /// Updates always the internal state of the contexts and returns true when could be different to the current proceded stack.
            /// </summary>
            public bool UpdateContexts()
            {
                // Returns true only when a stored context is no longer the current one, compared
                // by reference; adopting a first context or seeing no change returns false.
                TContext currentContext = GetCurrentContext();

                // Suppose that the context has changed (because ref is disposed and a new has been resumed) when current does not match the stored context?
                if (m_storedContext != null && currentContext != m_storedContext)
                {
                    // Unsubscribing first keeps the replaced context's later disposal from
                    // triggering this tracker.
                    m_storedContext.Disposing -= OnStoredContextDisposing;
                    // Set to null even when a new context is subscribed below, so IsRegistered
                    // will not attach the handler a second time.
                    m_IsRegistered = null;
                    m_storedContext = currentContext;
                    if (m_storedContext != null)
                        m_storedContext.Disposing += OnStoredContextDisposing;
                    return true;
                }
                else if (m_storedContext == null && currentContext != null)
                {
                    // First context seen while empty: it is subscribed and reported as unchanged,
                    // so the caller treats it as in progress rather than invalidated.
                    m_storedContext = currentContext;
                    m_storedContext.Disposing += OnStoredContextDisposing;
                    m_IsRegistered = true;
                }
                return false;
            }

            /// <summary>
            /// The work is tried before the stored context is cleared, so during CanExecute this
            /// tracker still counts as in progress.
            /// </summary>
            private void OnStoredContextDisposing(ActivityContextBase context)
            {
                m_Parent.TryExecute(this);

                m_IsRegistered = null;
                m_storedContext = null;
            }

            /// <summary>
            /// True while a context is stored, which makes ProceedWhenPossible defer the work; the
            /// handler is attached here only while the flag is still false.
            /// </summary>
            public bool IsRegistered()
            {
                TContext context = m_storedContext;
                if (context != null)
                {
                    if (m_IsRegistered == false)
                    {
                            context.Disposing += OnStoredContextDisposing;
                        m_IsRegistered = true;
                    }
                    return true;
                }
                return false;
            }
        }
    }

    public class ContextFloodgateForSingleItem<TBaggage> : ContextFloodgate
    {
        TBaggage m_storedBaggage;

        TBaggage m_oldBaggage;

        Action<TBaggage> m_proceedDelegate;

        public ContextFloodgateForSingleItem(Action<TBaggage> proceedDelegate)
        {
            m_proceedDelegate = proceedDelegate;
        }

        /// <summary>
        /// During the base call m_oldBaggage holds the previous value. If a tracked context was
        /// replaced, the invalidated path therefore delivers that earlier value. The new baggage
        /// stays stored for a later Execute.
        /// </summary>
        public void ProceedWhenPossible(TBaggage baggage)
        {
            m_oldBaggage = m_storedBaggage;
            m_storedBaggage = baggage;
            base.ProceedWhenPossible();
            m_oldBaggage = default(TBaggage);
        }

        /// <summary>
        /// m_oldBaggage is default outside the overload above, so an invalidated run started here
        /// delivers default.
        /// </summary>
        public void ProceedWhenPossible()
        {
            base.ProceedWhenPossible();
        }

        protected override void ExecuteInvalidated(IFloodgateContextTracker tracker)
        {
            if (m_proceedDelegate != null)
            {
                m_proceedDelegate(m_oldBaggage);
            }
        }

        protected override void Execute(IFloodgateContextTracker tracker)
        {
            if (m_proceedDelegate != null)
            {
                m_proceedDelegate(m_storedBaggage);
            }
            // Cleared after delivery, so a later Execute with nothing new passes default.
            m_storedBaggage = default(TBaggage);
        }
    }

    /// <summary>
    /// Gate whose pending work is a set of keyed lists: the lists are changed at once, and only the
    /// notification waits.
    /// </summary>
    public class ContextFloodgateForLists : ContextFloodgate
    {
        /// <summary>
        /// Optional lock object held weakly; the lists are changed under it only while it is still
        /// alive.
        /// </summary>
        WeakReference m_locker;

        Dictionary<int, IList> m_ListsBaggage;

        Action m_ProceedCallback;

        Action<int, IList, bool> m_ProceedInvalidatedCallback;

        IList m_LastItems;

        bool m_LastState;

        int m_LastBitmask;

        public ContextFloodgateForLists(Action proceedCallback, Action<int, IList, bool> proceedInvalidatedCallback, object locker)
        {
            m_ListsBaggage = new Dictionary<int, IList>();
            m_ProceedCallback = proceedCallback;
            m_ProceedInvalidatedCallback = proceedInvalidatedCallback;
            if (locker != null)
            {
                m_locker = DefferedExtensions.AsWeakRef(locker);
            }
        }


        /// <summary>
        /// Replaces any list already stored under the same key.
        /// </summary>
        public void AssignList<TList>(TList list, int key) where TList : IList
        {
            m_ListsBaggage[key] = list;
        }

        public void ProceedWhenPossible()
        {
            base.ProceedWhenPossible();
        }

        protected IEnumerable<int> CurrentKeys
        {
            get
            {
                return m_ListsBaggage.Keys.ToList();
            }
        }

        /// <summary>
        /// A bitmask of -1 selects every key. Otherwise keys not above the mask are tried from
        /// largest down. A key whose bits all lie in the remaining mask is taken, its value is
        /// subtracted, and the search restarts among keys not above what is left. With keys 1, 2, 4
        /// and 8 and mask 5, 4 is taken leaving 1, then 1 is taken leaving 0, giving 4 and 1.
        /// </summary>
        protected IEnumerable<int> GetKeysForBitmask(int bitmask)
        {
            if (bitmask == -1)
            {
                return CurrentKeys;
            }
            List<int> keyList = new List<int>();
            IEnumerable<int> keys = CurrentKeys.Where(k => k <= bitmask).OrderBy(key => -key);

            int i = 0;
            while (keys.Any())
            {
                int key = keys.ElementAt(i);
                if ((bitmask & key) == key)
                {
                    bitmask -= key;
                    keys = keys.Where(k => k <= bitmask);
                    i = 0;
                    keyList.Add(key);
                }
                else
                {
                    // When no remaining candidate fits, the search stops with what it has; bits
                    // without a matching key are ignored.
                    i++;
                    if (i >= keys.Count())
                    {
                        break;
                    }
                }
            }
            return keyList;
        }

        /// <summary>
        /// Bitmask, item and mode live in fields only while the base call runs, so
        /// ExecuteInvalidated can report exactly this change.
        /// </summary>
        public void ProceedWhenPossibleSingleItem(int bitmask, object item, bool add)
        {
            m_LastBitmask = bitmask;
            m_LastItems = new[] { item };
            m_LastState = add;
            IEnumerable<int> keylist = GetKeysForBitmask(bitmask);
            // The lock is taken only while the weakly held locker still exists; otherwise the
            // lists are changed without locking.
            if (m_locker != null && m_locker.IsAlive)
            {
                lock (m_locker.Target)
                {
                    foreach (var key in keylist)
                    {
                        if (add)
                        {
                            m_ListsBaggage[key].Add(item);
                        }
                        else
                        {
                            m_ListsBaggage[key].Remove(item);
                        }
                    }
                }
            }
            else
            {
                foreach (var key in keylist)
                {
                    if (add)
                    {
                        m_ListsBaggage[key].Add(item);
                    }
                    else
                    {
                        m_ListsBaggage[key].Remove(item);
                    }
                }
            }

            // Notification is decided after the lists already contain the change.
            base.ProceedWhenPossible();
            // Reset so an invalidated run reached later through the parameterless overload reports
            // int.MinValue, null and false instead of this change.
            m_LastBitmask = int.MinValue;
            m_LastItems = null;
            m_LastState = default(bool);
        }

        /// <summary>
        /// Same flow as ProceedWhenPossibleSingleItem, with the whole items list applied to each
        /// selected list and passed on when invalidated.
        /// </summary>
        public void ProceedWhenPossibleItemRange(int bitmask, IList items, bool add)
        {
            m_LastBitmask = bitmask;
            m_LastItems = items;
            m_LastState = add;
            IEnumerable<int> keylist = GetKeysForBitmask(bitmask);
            if (m_locker != null && m_locker.IsAlive)
            {
                lock (m_locker.Target)
                {
                    foreach (var key in keylist)
                    {
                        if (add)
                        {
                            m_ListsBaggage[key].AddRange(items);
                        }
                        else
                        {
                            m_ListsBaggage[key].RemoveRange(items);
                        }
                    }
                }
            }
            else
            {
                foreach (var key in keylist)
                {
                    if (add)
                    {
                        m_ListsBaggage[key].AddRange(items);
                    }
                    else
                    {
                        m_ListsBaggage[key].RemoveRange(items);
                    }
                }
            }

            base.ProceedWhenPossible();
            m_LastBitmask = int.MinValue;
            m_LastItems = null;
            m_LastState = default(bool);
        }

        /// <summary>
        /// Notification without details; the callback has to read the lists itself.
        /// </summary>
        protected override void Execute(IFloodgateContextTracker tracker)
        {
            if (m_ProceedCallback != null)
            {
                m_ProceedCallback();
            }
        }

        /// <summary>
        /// Reports the change in flight, so the receiver can handle just that bitmask, those items
        /// and the add or remove flag.
        /// </summary>
        protected override void ExecuteInvalidated(IFloodgateContextTracker tracker)
        {
            if (m_ProceedInvalidatedCallback != null)
            {
                m_ProceedInvalidatedCallback(m_LastBitmask, m_LastItems, m_LastState);
            }
        }
    }
}
