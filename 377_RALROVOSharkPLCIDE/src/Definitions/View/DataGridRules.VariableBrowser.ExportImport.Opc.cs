/*
 * Tracks which references have appeared in IncludePlcInOpcExport values and notifies callbacks
 * registered for those references. A property-changed subscription feeds each new value into a
 * shared set. It fires the "added" callbacks of references that enter the set for the first time,
 * and the "any" callbacks of the value's last reference. Callers register through CreateUpdater
 * and unregister by disposing the returned handle. Closing the solution clears the set and both
 * callback tables.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using static RALROVO.SharkPLC.IDE.Definitions.LibraryModel.MetadataPropertiesExportImportOpc;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    class OpcVisibleManager
    {
        private class Subscriptions
        {
            /// <summary>
            /// The filter passes only IncludePlcInOpcExport changes raised on a Metadata item, so
            /// the handler's cast to Metadata cannot fail.
            /// </summary>
            [EventSubscription]
            public static readonly IDisposable m_PropertyChangedEventSubscription =
                ApplicationEvents.PropertyChangedEvent.Subscribe(t => Current.OnIncludePlcInOpcExportChanged((Metadata)t.Item1),
                   ThreadOption.UIThread, t => ReferenceEquals(t.Item2, IncludePlcInOpcExport) && t.Item1 is Metadata);

            [EventSubscription]
            public static readonly IDisposable m_SolutionClosedEventSubscription =
                SolutionEvents.SolutionClosedEvent.Subscribe(x => Current.OnSolutionClosed(), ThreadOption.UIThread);
        }


        public static OpcVisibleManager Current => m_Current.Value;

        /// <summary>
        /// Lazy builds the single instance on first access of Current, which can be the first event
        /// routed through Subscriptions.
        /// </summary>
        private static readonly Lazy<OpcVisibleManager> m_Current = new Lazy<OpcVisibleManager>(() => new OpcVisibleManager());

        /// <summary>
        /// References seen in any IncludePlcInOpcExport value; the change handler adds them and
        /// only OnSolutionClosed removes them.
        /// </summary>
        private HashSet<ItemReference> m_WithVariables = new HashSet<ItemReference>();
        private readonly object m_Locker = new object();

        /// <summary>
        /// Multicast delegates per reference: the "any" table fires for the last reference of every
        /// change, the "added" table only when a reference first enters m_WithVariables.
        /// </summary>
        private Dictionary<ItemReference, Action> m_OnAnyUpdaters = new Dictionary<ItemReference, Action>();
        private Dictionary<ItemReference, Action> m_OnAddedUpdaters = new Dictionary<ItemReference, Action>();

        void OnSolutionClosed()
        {
            lock (m_Locker)
            {
                m_WithVariables.Clear();
                m_OnAddedUpdaters.Clear();
                m_OnAnyUpdaters.Clear();
            }
        }

        void OnIncludePlcInOpcExportChanged(Metadata item)
        {
            var value = IncludePlcInOpcExport.Get(item);

            // Example: for a value [A, B] where A is already known, B is added and its "added"
            // callbacks fire, then B's "any" callbacks fire because B is last; an empty value
            // fires nothing.
            for(int i = 0; i < value.Length; i++)
            {
                bool res = false;
                lock(m_Locker)
                {
                    res = m_WithVariables.Add(value[i]);
                }
                if(res)
                {
                    SendCallbacks(value[i], any: false);
                }
                if(i == value.Length - 1)
                {
                    SendCallbacks(value[i], any: true);
                }
            }
        }

        public bool HasVisibleVariables(ItemReference x)
        {
            return m_WithVariables.Contains(x);
        }


        void SendCallbacks(ItemReference itemReference, bool any = false)
        {
            Action cb;
            // The delegate is read under the lock and invoked after it is released, so callbacks
            // never run while the lock is held; a missing key leaves cb null and nothing is
            // called.
            lock(m_Locker)
            {
                if(any)
                {
                    m_OnAnyUpdaters.TryGetValue(itemReference, out cb);
                }
                else
                {
                    m_OnAddedUpdaters.TryGetValue(itemReference, out cb);
                }
            }
            cb?.Invoke();
        }

        /// <summary>
        /// Combining delegates covers the first registration (null plus callback gives callback) as
        /// well as repeated ones. Removal takes out the last matching occurrence and can leave a
        /// null entry, which SendCallbacks treats as no callback.
        /// </summary>
        internal IDisposable CreateUpdater(ItemReference plcRef, Action callback, bool any = false)
        {
            if (any)
            {
                lock (m_Locker)
                {
                    m_OnAnyUpdaters.TryGetValue(plcRef, out var old);
                    m_OnAnyUpdaters[plcRef] = old + callback;
                }
                return new ActionDisposable(() =>
                {
                    lock (m_Locker)
                    {
                        if (m_OnAnyUpdaters.TryGetValue(plcRef, out var old))
                        {
                            m_OnAnyUpdaters[plcRef] = old - callback;
                        }
                    }
                });
            }
            else
            {
                lock (m_Locker)
                {
                    m_OnAddedUpdaters.TryGetValue(plcRef, out var old);
                    m_OnAddedUpdaters[plcRef] = old + callback;
                }
                return new ActionDisposable(() =>
                {
                    if (m_OnAddedUpdaters.TryGetValue(plcRef, out var old))
                    {
                        m_OnAddedUpdaters[plcRef] = old - callback;
                    }
                });
            }
        }


    }
}
