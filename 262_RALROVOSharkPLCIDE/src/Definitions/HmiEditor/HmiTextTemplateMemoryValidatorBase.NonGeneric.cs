/*
 * Tracks which HMI text gadget definitions a template uses, counting them in a dictionary the
 * subclass supplies, and raises property-change notifications for subclasses through
 * DoPropertyChange. Start runs the subclass's StartInternal inside a transaction from the
 * inherited TryRunTransaction, guarded by an atomic flag so only the first call can run it.
 * Subclasses supply entry registration, connection tracking, target lookup and error reporting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Core;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// This is the base type for validating HMI data memory registrations
    /// </summary>
    public abstract class HmiTextTemplateMemoryValidatorBase : DisposeTransactionsPatternBase, INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region Protected Members

        /// <summary>
        /// Subclasses must call this method to change properties
        /// </summary>
        public void DoPropertyChange<T>(ref T valueHolder, string propertyName, T newValue)
        {
            // Only do the work if the property changed
            if (((object)newValue) != ((object)valueHolder))
            {
                // Value types box into separate objects, so they always pass the reference check
                // above; this test then compares by Equals, and a null old value counts as a
                // change. For example, old 3 and new 3 raises nothing, while old null and new "a"
                // raises both events.
                if (typeof(T).IsPrimitive && !valueHolder.Equals(newValue) || null == valueHolder || !valueHolder.Equals(newValue))
                {
                    // Raise the property changing
                    this.RaisePropertyChanging(propertyName);

                    // Change the value
                    valueHolder = newValue;

                    // Raise the property changed
                    this.RaisePropertyChanged(propertyName);
                }
            }
        }

        #endregion // Protected Members
        #region State

        /// <summary>
        /// Holds 0 until Start first runs, then 1; Start flips it atomically, so concurrent callers
        /// cannot both get past the check.
        /// </summary>
        protected int m_StartState = 0;

        protected HmiTextTemplate m_Template;

        #endregion // State

        #region Constructor

        protected HmiTextTemplateMemoryValidatorBase(HmiTextTemplate template)
        {
            // Kept only for the Template property; Start passes its own argument to StartInternal,
            // not this field.
            m_Template = template;
        }

        #endregion // Constructor

        #region Public Properties

        public HmiTextTemplate Template
        {
            get { return m_Template; }
        }

        /// <summary>
        /// Add and Remove change this dictionary in place, so an implementation must return the
        /// same instance each time for the counts to persist.
        /// </summary>
        public abstract Dictionary<IHmiTextGadgetDefinition, int> GadgetCount { get; }

        #endregion // Public Properties

        #region Abstract Methods

        protected abstract void StartInternal(HmiTextTemplate template);

        #endregion // Abstract Methods

        #region Displaytype Objects

        /// <summary>
        /// Counts how many times a definition has been added; the first add stores 1 and the second
        /// makes it 2.
        /// </summary>
        public virtual void AddDisplayTypeObject(IHmiTextGadgetDefinition type)
        {
            if (GadgetCount.ContainsKey(type))
            {
                GadgetCount[type]++;
            }
            else
            {
                GadgetCount[type] = 1;
            }
        }

        /// <summary>
        /// A definition that was never added is ignored; a count may reach zero or below, and its
        /// key is never removed.
        /// </summary>
        public virtual void RemoveDisplayTypeObject(IHmiTextGadgetDefinition type)
        {
            if (GadgetCount.ContainsKey(type))
            {
                GadgetCount[type]--;
            }
        }

        /// <summary>
        /// Maps a gadget instance to its definition so that counts are kept per definition; a null
        /// gadget returns null.
        /// </summary>
        public virtual IHmiTextGadgetDefinition NormalizeDisplayType(IHmiTextGadget type)
        {
            if (null == type)
                return null;
            return type.GadgetDefinition;
        }

    #endregion // Displaytype Objects

        #region Public Methods

        public void Start(HmiTextTemplate template)
        {
            // CompareExchange returns the previous state, so only the caller that sees 0 goes on;
            // the flag stays 1 even when TryRunTransaction fails, and later calls then do nothing.
            IDisposable transaction;

            // Only start once
            if (0 == System.Threading.Interlocked.CompareExchange(
                ref m_StartState, 1, 0) && TryRunTransaction(out transaction))
            {
                // Disposing the transaction ends it after StartInternal, also when StartInternal
                // throws.
                using (transaction)
                {
                    StartInternal(template);
                }
            }
        }

        public abstract void RegisterEntry(HmiTextMenuEntry entry);

        public abstract void UnregisterEntry(HmiTextMenuEntry entry);

        #endregion // Public Methods

        #region Internal Methods

        internal abstract void RemoveConnection(Guid connection);

        internal abstract void AddConnection(Guid connection);

        public abstract WeakReferenceKey<HmiTextMenuEntry> GetTargetForRegistration(
            EntryMemoryRegistrationBase reg);

        #endregion // Internal Methods

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        #endregion // Public Events

        #region Error Detection and Handling

        public abstract IEnumerable<Tuple<bool, string>> GetExceptions();

        #endregion // Error Detection and Handling

        #region Protected Methods

        /// <summary>
        /// Signal that a property has changed
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(String propertyName)
        {
            // Get hold of the current changed events
            PropertyChangedEventHandler cache = PropertyChanged;

            // Testing the local copy instead of the event field avoids a null call if the last
            // handler unsubscribes between the test and the call.
            if (null != cache)
            {
                cache(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Signal that a property is about to change
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanging(String propertyName)
        {
            PropertyChangingEventHandler cache = PropertyChanging;
            if (null != cache)
            {
                cache(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion // Protected Methods
    }
}
