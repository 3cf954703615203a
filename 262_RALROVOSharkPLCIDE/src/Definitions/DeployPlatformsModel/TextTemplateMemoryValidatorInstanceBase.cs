/*
 * Tracks an HMI text template's menu-entry tree to support memory validation, with subclasses
 * supplying the per-entry registrations and the actual checks. The constructor stores the
 * template, device and caps keys and creates the bookkeeping maps. It then calls Init and
 * registers the root entry, which recursively registers every descendant. Shared counters track
 * gadget definitions, entries per depth and reference counts per connection GUID, and subclasses
 * react through the connection hooks. Results live in an observable dictionary that callers can
 * subscribe to. Each public mutator returns immediately when TryRunTransaction refuses to start a
 * transaction.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public abstract class TextTemplateMemoryValidatorInstanceBase<TEntryRegistration>: DisposeTransactionsPatternBase, ITextTemplateMemoryValidator
        where TEntryRegistration:EntryMemoryRegistrationBase
    {
        /// <summary>
        /// Registration lock guards the entry map and the depth and gadget counters, which the
        /// entry hooks update; the connection lock guards m_Connections.
        /// </summary>
        protected readonly Object m_RegistrationLock = new object();
        protected readonly Object m_ConnectionLock = new object();
        
        protected HmiTextTemplate m_Template;
        protected Item m_TargetDevice;
        protected ObservableDictionary<String, ValidationResult> m_ValidationDictionary;
        protected String m_CapsKey;
        protected String m_MemoryCapsKey;
        
        /// <summary>
        /// Keys come from WeakExtensions.AsWeakKey; values may be null and are skipped wherever
        /// they would be disposed.
        /// </summary>
        protected Dictionary<WeakReferenceKey<HmiTextMenuEntry>, TEntryRegistration> m_EntryRegistrations;
        /// <summary>
        /// Count per gadget definition, raised by AddDisplayTypeObject and lowered when an entry
        /// with a DisplayType is unregistered.
        /// </summary>
        protected Dictionary<IHmiTextGadgetDefinition, int> m_GadgetCount;
        protected Dictionary<int, int> m_DepthCounts;
        /// <summary>
        /// Reference count per connection; the add and remove hooks fire only on transitions
        /// between absent and present.
        /// </summary>
        protected Dictionary<Guid, Int32> m_Connections;

        public abstract Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> WatchedProperties { get; }
        
        public IDictionary<string, ValidationResult> ValidationResults 
        {
            get { return m_ValidationDictionary; }
        }
        
        protected abstract void Init();
        
        protected abstract TEntryRegistration CreateRegistration(HmiTextMenuEntry target, int depth);
        
        public abstract void OnConnectionRemoved(Guid connection);
        
        public abstract void OnConnectionAdded(Guid connection);
        
        
        /// <summary>
        /// Init runs from this constructor, before any derived constructor body. State that a
        /// subclass sets in its own constructor body is therefore not yet available in Init or
        /// CreateRegistration. The template must be non-null because its root entry is registered
        /// here.
        /// </summary>
        public TextTemplateMemoryValidatorInstanceBase(
            HmiTextTemplate template,  
            Item targetDevice,
            String capsKey,
            String memoryCapsKey
        )
        { 
            m_Template = template; 
            m_TargetDevice = targetDevice;
            m_CapsKey = capsKey;
            m_MemoryCapsKey = memoryCapsKey;
            
            this.m_ValidationDictionary = new ObservableDictionary<string, ValidationResult>();
            
            this.m_EntryRegistrations = new Dictionary<WeakReferenceKey<HmiTextMenuEntry>, TEntryRegistration>();
            this.m_GadgetCount = new Dictionary<IHmiTextGadgetDefinition, int>();
            this.m_DepthCounts = new Dictionary<int, int>();
            this.m_Connections = new Dictionary<Guid, int>();

            this.Init();
            
            this.RegisterEntry(m_Template.RootMenuEntry);
        }
        
        /// <summary>
        /// Each dictionary change is forwarded as (key, value); a removal is forwarded as (key,
        /// null). Disposing the returned object detaches the handler.
        /// </summary>
        public IDisposable CreateResultsSubscription(Action<String, ValidationResult> callback)
        {
            EventHandler<NotifyDictionaryChangedEventArgs<string, ValidationResult>> handler = (col, args) =>
            {
                var specific = args as NotifyDictionaryChangedEventArgs<string, ValidationResult>;
                
                if(specific.NewValuePresent == false)
                {
                    callback.Invoke(specific.Key, null);        
                    return;
                }

                callback.Invoke(specific.Key, specific.NewValue.Value);
            };
            this.m_ValidationDictionary.ItemChanged += handler;
            return new ActionDisposable(() => this.m_ValidationDictionary.ItemChanged -= handler);
        }
        
        /// <summary>
        /// First call for a definition sets the count to 1; later calls increment it, so two
        /// entries of one type give 2.
        /// </summary>
        public virtual void AddDisplayTypeObject(IHmiTextGadgetDefinition type)
        {
            if(this.m_GadgetCount.ContainsKey(type))
            {
                this.m_GadgetCount[type]++;        
                return;
            }
            
            this.m_GadgetCount[type] = 1;
        }

       /// <summary>
       /// Unknown definitions are ignored; known ones are decremented but stay in the map, even at
       /// zero.
       /// </summary>
       public virtual void RemoveDisplayTypeObject(IHmiTextGadgetDefinition type)
        {
            if(this.m_GadgetCount.ContainsKey(type))
            {
                this.m_GadgetCount[type]--;        
                return;
            }
        }

        /// <summary>
        /// Maps a gadget to its definition; a null gadget yields null.
        /// </summary>
        public virtual IHmiTextGadgetDefinition NormalizeDisplayType(IHmiTextGadget gadget)
        {
            if(gadget == null)
                return null;
                
            return gadget.GadgetDefinition;
        }
        
        /// <summary>
        /// Counts registered entries per depth; for example, two entries at depth 2 leave
        /// m_DepthCounts[2] == 2.
        /// </summary>
        protected virtual void OnEntryRegistered(HmiTextMenuEntry item, TEntryRegistration reg)
        {
            if(this.m_DepthCounts.ContainsKey(reg.Depth))
            {
                this.m_DepthCounts[reg.Depth]++;      
                return;
            }
            
            this.m_DepthCounts[reg.Depth] = 1;
        }
        
        /// <summary>
        /// Reverses the gadget and depth counts for an entry, and drops a depth key once its count
        /// reaches zero.
        /// </summary>
        protected virtual void OnEntryUnregistred(HmiTextMenuEntry item, TEntryRegistration reg)
        {
            if(reg.DisplayType != null)
                this.RemoveDisplayTypeObject(reg.DisplayType);
                
            if(this.m_DepthCounts.ContainsKey(reg.Depth))
            {
                this.m_DepthCounts[reg.Depth]--;      
                
                if(this.m_DepthCounts[reg.Depth] <= 0)
                {
                    this.m_DepthCounts.Remove(reg.Depth);
                }
            }
        }
        
        /// <summary>
        /// Example: a connection added twice goes from 2 to 1 on the first removal. The second
        /// removal deletes it and fires OnConnectionRemoved. Unknown GUIDs are ignored.
        /// </summary>
        public void RemoveConnection(Guid connection)
        {
            if(!this.TryRunTransaction(out var transaction)) return;
            
            try
            {
                lock(this.m_ConnectionLock)
                {
                    if(!m_Connections.ContainsKey(connection))
                    {
                        return;        
                    }
                    
                    if(m_Connections[connection] == 1)
                    {
                        m_Connections.Remove(connection);
                        this.OnConnectionRemoved(connection);
                        return;
                    }
                    
                    m_Connections[connection] -= 1;                    
                }
            }
            finally
            {
                // The transaction is disposed even on the early returns inside the lock.
                transaction.Dispose();
            }
        }
        
        /// <summary>
        /// OnConnectionAdded fires only for the first add of a GUID, and it runs while the
        /// connection lock is held.
        /// </summary>
        public void AddConnection(Guid connection)
        {
            if(!this.TryRunTransaction(out var transaction)) return;

            try
            {
                lock(this.m_ConnectionLock)
                {
                    if(m_Connections.ContainsKey(connection))
                    {
                        m_Connections[connection] += 1;
                        return;
                    }

                    m_Connections[connection] = 1;

                    this.OnConnectionAdded(connection);
                }
            }
            finally
            {
                transaction.Dispose();
            }
        }
        
        /// <summary>
        /// Re-registering an entry first reverses the old registration's counts and disposes it, so
        /// a subtree is replaced rather than counted twice. Children are registered recursively
        /// while the lock is held; Monitor locks are re-entrant, and each call opens its own nested
        /// transaction.
        /// </summary>
        public void RegisterEntry(HmiTextMenuEntry item)
        {
            if(!this.TryRunTransaction(out var transaction)) return;
            
            try
            {
                var weakKey = WeakExtensions.AsWeakKey(item);
                
                lock(this.m_RegistrationLock)
                {
                    if(m_EntryRegistrations.TryGetValue(weakKey, out var reg) && reg != null)
                    {
                        this.OnEntryUnregistred(item, reg);
                        reg.Dispose();
                    }

                    // The depth recorded in the registration comes from item.Depth at the time of
                    // registration.
                    this.m_EntryRegistrations[weakKey] = reg = CreateRegistration(item, item.Depth);
                    
                    this.OnEntryRegistered(item, reg);
                    
                    foreach(var ch in item.ChildrenEx)
                    {
                        this.RegisterEntry(ch); 
                    }
                }
            }
            finally
            {
                transaction.Dispose();
            }
        }
        
        /// <summary>
        /// Removes the entry and recurses through ChildrenEx. Null registrations are removed
        /// without running hooks, and children are visited even when the entry itself had no
        /// registration.
        /// </summary>
        public void UnregisterEntry(HmiTextMenuEntry item)
        {
            if(!this.TryRunTransaction(out var transaction)) return;

            var weakKey = WeakExtensions.AsWeakKey(item);

            try
            {
                lock(this.m_RegistrationLock)
                {
                    if(m_EntryRegistrations.TryGetValue(weakKey, out var reg))
                    {
                        if(reg != null)
                        {
                            this.OnEntryUnregistred(item, reg);
                            reg.Dispose();
                        }    

                        m_EntryRegistrations.Remove(weakKey);
                    }
                    
                    foreach(var ch in item.ChildrenEx)
                    {
                        this.UnregisterEntry(ch); 
                    }
                }
            }
            finally
            {
                transaction.Dispose();
            }
        }
        
        /// <summary>
        /// Linear search that matches by reference identity. It returns a default key when no
        /// registration matches or when the transaction is refused.
        /// </summary>
        public WeakReferenceKey<HmiTextMenuEntry>  GetTargetForRegistration(EntryMemoryRegistrationBase reg)
        {
            WeakReferenceKey<HmiTextMenuEntry>  result = default(WeakReferenceKey<HmiTextMenuEntry> );
            
            if(!this.TryRunTransaction(out var transaction)) return result;
            
            try
            {
                lock(this.m_RegistrationLock)
                {
                    result = this.m_EntryRegistrations
                        .FirstOrDefault(_reg => ReferenceEquals(_reg.Value, reg))
                        .Key;
                }
            }
            finally
            {
                transaction.Dispose();
            }
            
            return result;
        }
        
        /// <summary>
        /// Disposes every non-null registration and empties the map without running
        /// OnEntryUnregistred, so the depth and gadget counters keep their last values.
        /// </summary>
        protected override void DisposeInternal()
        {
            m_Template = null;
            
            foreach(var dispose in this.m_EntryRegistrations.Values.Where(value => value != null))
            {
                dispose.Dispose();
            }
            
            this.m_EntryRegistrations.Clear();      
        }
    }
}
