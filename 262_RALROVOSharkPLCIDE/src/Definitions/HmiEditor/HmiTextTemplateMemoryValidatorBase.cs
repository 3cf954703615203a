/*
 * Keeps, for one HMI text template, a registration object for each menu entry, along with counts
 * of entries per depth and of references per connection GUID. StartInternal stores the template
 * and registers its root entry. RegisterEntry and UnregisterEntry then walk ChildrenEx
 * recursively, so a whole subtree is added or removed in one call. Each public change runs only
 * when TryRunTransaction hands back a handle, and that handle is disposed in a finally block.
 * Entry registrations are guarded by m_RegistrationLock and connection counts by m_ConnectionLock.
 * Subclasses create the registrations and react to the first add and the last removal of a
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// TEntryRegistration is the concrete per-entry registration type that CreateRegistration
    /// builds and that the dictionaries below store.
    /// </summary>
    public abstract class HmiTextTemplateMemoryValidatorBase<TEntryRegistration> : HmiTextTemplateMemoryValidatorBase
         where TEntryRegistration : EntryMemoryRegistrationBase
    {
        /// <summary>
        /// Keys come from WeakExtensions.AsWeakKey(item), so every lookup for an entry must build
        /// its key the same way. Values may be null, and RegisterEntry, UnregisterEntry and
        /// DisposeInternal all skip null values before disposing.
        /// </summary>
        protected Dictionary<WeakReferenceKey<HmiTextMenuEntry>, TEntryRegistration> m_EntryRegistrations;
        /// <summary>
        /// In this class only DisposeInternal writes to this map, and it sets every existing key to
        /// 0 rather than removing the key.
        /// </summary>
        protected Dictionary<IHmiTextGadgetDefinition, int> m_GadgetCount;
        /// <summary>
        /// Counts registered entries per depth, and a key exists only while its count is above
        /// zero. Example: two entries at depth 1 give {1:2}, one unregister leaves {1:1}, and a
        /// second unregister removes the key.
        /// </summary>
        protected Dictionary<int, int> m_DepthCounts;
        /// <summary>
        /// Reference count per connection GUID, maintained by AddConnection and RemoveConnection.
        /// </summary>
        protected Dictionary<Guid, int> m_Connections;
        /// <summary>
        /// Entry registration and connection counting use separate locks, so neither one holds the
        /// other's lock.
        /// </summary>
        protected readonly object m_RegistrationLock = new object();
        protected readonly object m_ConnectionLock = new object();

        public HmiTextTemplateMemoryValidatorBase(HmiTextTemplate template)
            : base(template)
        {
            m_Connections = new Dictionary<Guid, int>();
            m_GadgetCount = new Dictionary<IHmiTextGadgetDefinition, int>();
            m_EntryRegistrations = new Dictionary<WeakReferenceKey<HmiTextMenuEntry>, TEntryRegistration>();
            m_DepthCounts = new Dictionary<int, int>();
        }

        public override Dictionary<IHmiTextGadgetDefinition, int> GadgetCount
        {
            get { return m_GadgetCount; }
        }

        /// <summary>
        /// Called by RegisterEntry with the entry's Depth at the moment of registration.
        /// </summary>
        protected abstract TEntryRegistration CreateRegistration(HmiTextMenuEntry target, int depth);
        /// <summary>
        /// Invoked while m_ConnectionLock is held, and only when a GUID's count drops from 1 to
        /// removal.
        /// </summary>
        public abstract void OnConnectionRemoved(Guid connection);
        /// <summary>
        /// Invoked while m_ConnectionLock is held, and only when a GUID is seen for the first time.
        /// </summary>
        public abstract void OnConnectionAdded(Guid connection);

        /// <summary>
        /// Overrides that skip this base call leave m_DepthCounts unbalanced against the decrement
        /// in OnEntryUnregistred.
        /// </summary>
        protected virtual void OnEntryRegistered(HmiTextMenuEntry item, TEntryRegistration reg)
        {
            if (m_DepthCounts.ContainsKey(reg.Depth))
            {
                m_DepthCounts[reg.Depth]++;
            }
            else
            {
                m_DepthCounts[reg.Depth] = 1;
            }
        }

        protected virtual void OnEntryUnregistred(HmiTextMenuEntry item, TEntryRegistration reg)
        {
            // Releases the registration's display type object before the depth bookkeeping runs.
            if (reg.DisplayType != null)
            {
                RemoveDisplayTypeObject(reg.DisplayType);
            }
            // The decrement only happens for a depth that is already counted, so an unmatched
            // unregister never creates a key with a negative count.
            if (m_DepthCounts.ContainsKey(reg.Depth))
            {
                m_DepthCounts[reg.Depth]--;
                if (m_DepthCounts[reg.Depth] <= 0)
                    m_DepthCounts.Remove(reg.Depth);
            }
        }
        protected override void DisposeInternal()
        {
            // A null template means the validator was never started or is already disposed, so a
            // repeated call does nothing.
            if (m_Template == null)
                return;
            m_Template = null;
            foreach (TEntryRegistration reg in m_EntryRegistrations.Values.Where((TEntryRegistration value) => { return value != null; }))
            {
                reg.Dispose();
            }
            m_EntryRegistrations.Clear();
            m_Connections.Clear();
            m_DepthCounts.Clear();
            // Loops over a ToList snapshot so the dictionary can be written while iterating. Keys
            // stay in the map with a count of zero.
            foreach (var pair in GadgetCount.ToList())
            {
                GadgetCount[pair.Key] = 0;
            }
        }

        protected override void StartInternal(HmiTextTemplate template)
        {
            // Registering the root entry recursively registers every entry of the template tree.
            m_Template = template;
            RegisterEntry(m_Template.RootMenuEntry);
        }

        internal override void RemoveConnection(Guid connection)
        {
            IDisposable disposable;
            // If no transaction can be started, the call returns without changing any count.
            if (TryRunTransaction(out disposable))
            {
                try
                {
                    lock (m_ConnectionLock)
                    {
                        if (m_Connections.ContainsKey(connection))
                        {
                            // A count of 1 is the last reference, so the GUID is removed and the
                            // subclass is notified. Example: two adds give 2, the first remove
                            // leaves 1, and the second remove deletes the key and calls
                            // OnConnectionRemoved. An unknown GUID is ignored.
                            if (m_Connections[connection] == 1)
                            {
                                m_Connections.Remove(connection);
                                OnConnectionRemoved(connection);
                            }
                            else
                                m_Connections[connection] -= 1;
                        }
                    }
                }
                finally
                {
                    disposable.Dispose();
                }
            }
        }

        internal override void AddConnection(Guid connection)
        {
            IDisposable disposable;
            if (TryRunTransaction(out disposable))
            {
                try
                {
                    lock (m_ConnectionLock)
                    {
                        // Repeated adds only raise the count. The first add stores 1 and notifies
                        // the subclass.
                        if (m_Connections.ContainsKey(connection))
                            m_Connections[connection] += 1;
                        else
                        {
                            m_Connections[connection] = 1;
                            OnConnectionAdded(connection);
                        }
                    }
                }
                finally
                {
                    disposable.Dispose();
                }
            }
        }

        public sealed override void RegisterEntry(HmiTextMenuEntry item)
        {
            IDisposable disposable;
            if (TryRunTransaction(out disposable))
            {
                try
                {
                    lock (m_RegistrationLock)
                    {
                        WeakReferenceKey<HmiTextMenuEntry> key = WeakExtensions.AsWeakKey(item);
                        TEntryRegistration reg;
                        // An entry that is registered again is first unregistered and its old
                        // registration disposed, so its depth and display type are not counted
                        // twice.
                        if (m_EntryRegistrations.TryGetValue(key, out reg) && reg != null)
                        {
                            OnEntryUnregistred(item, reg);
                            reg.Dispose();
                        }
                        // The new registration replaces any earlier one under the same key.
                        m_EntryRegistrations[key] = reg = CreateRegistration(item, item.Depth);
                        OnEntryRegistered(item, reg);
                        // Each child goes through RegisterEntry again, which starts its own
                        // transaction and re-enters m_RegistrationLock. A C# lock can be
                        // re-entered by the thread that already holds it.
                        foreach (HmiTextMenuEntry child in item.ChildrenEx)
                        {
                            RegisterEntry(child);
                        }
                    }
                }
                finally
                {
                    disposable.Dispose();
                }
            }
        }

        public sealed override void UnregisterEntry(HmiTextMenuEntry item)
        {
            IDisposable disposable;
            if (TryRunTransaction(out disposable))
            {
                WeakReferenceKey<HmiTextMenuEntry> key = WeakExtensions.AsWeakKey(item);
                try
                {
                    lock (m_RegistrationLock)
                    {
                        TEntryRegistration reg;
                        // Entries that have no registration are skipped, but their children are
                        // still walked and unregistered.
                        if (m_EntryRegistrations.TryGetValue(key, out reg))
                        {
                            if (reg != null)
                            {
                                OnEntryUnregistred(item, reg);
                                reg.Dispose();
                            }
                            // The key is removed even when its stored value was null.
                            m_EntryRegistrations.Remove(key);
                        }
                        foreach (HmiTextMenuEntry child in item.ChildrenEx)
                        {
                            UnregisterEntry(child);
                        }
                    }
                }
                finally
                {
                    disposable.Dispose();
                }
            }
        }

        public sealed override WeakReferenceKey<HmiTextMenuEntry> GetTargetForRegistration(EntryMemoryRegistrationBase reg)
        {
            WeakReferenceKey<HmiTextMenuEntry> ret = default(WeakReferenceKey<HmiTextMenuEntry>);
            IDisposable disposable;
            if (TryRunTransaction(out disposable))
            {
                try
                {
                    lock (m_RegistrationLock)
                    {
                        // Scans all registrations for one that is the same object as reg, which
                        // takes time proportional to the number of entries. The result is the
                        // default key when nothing matches or when no transaction could be
                        // started.
                        ret = m_EntryRegistrations.FirstOrDefault(_reg => _reg.Value == reg).Key;
                    }
                }
                finally
                {
                    disposable.Dispose();
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// A registration whose watched properties are chosen from
    /// HT200MemoryValidator.HT200WatchedProperties by its DisplayType.
    /// </summary>
    public class HT200EntryMemoryRegistration : EntryMemoryRegistrationBase
    {
        public HT200EntryMemoryRegistration(HmiTextMenuEntry target, HmiTextTemplateMemoryValidatorBase parentValidator, int depth)
            : base(target, parentValidator, depth)
        { }

        protected override void InstallPropertyWatch(HmiTextMenuEntry target)
        {
            foreach (PropertyMemoryWatchRegistrationHelper mwha in HT200MemoryValidator.HT200WatchedProperties[DisplayType])
            {
                PropertyMemoryWatchRegistration h = mwha.Register(target.Gadget, this);
                // Stored under the helper's ValueProperty, so a second helper for the same
                // property replaces the first subscription.
                m_WatchedPropertyChangedSubscriptions[mwha.ValueProperty] = h;
                // Evaluates the current gadget value once right away, instead of waiting for the
                // first property change.
                h.OnPropertyChanged(target.Gadget);
            }
        }
    }
}
