/*
 * Drives the dialog that lists the variables read from an explored MBUS meter and lets the user
 * choose which ones to import. The constructor sorts the result's AvailableVariables into an
 * observable collection and subscribes to each item's Import property. From the items it derives a
 * tri-state ImportAll and a PartialImport flag, and setting ImportAll writes one value back into
 * every item. AllOrPartialLogicHelpers holds this all-or-partial logic and the per-item
 * subscription, which is rebuilt when the collection changes and released in OnDisposing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Dialog logic for found meters
    /// </summary>
    public class ExploreMbusMeterFoundDialog : DialogLogicBase<DriverCommandCommissioningResult>, ILocallyCommandable, ICanClose
    {
        public ExploreMbusMeterFoundDialog(ExploreMbusMeterResult result)
        {
            Result = result;

            InitVariableList();

            Hint = GT._("Select variables");

            UpdateResult();
        }

        private void InitVariableList()
        {
            var variables = (Result as ExploreMbusMeterResult).AvailableVariables;
            // Variables are sorted by value information string, then by sub-unit, storage number
            // and tariff. A null list gives an empty collection, so AvailableVariables is never
            // null once the dialog is constructed.
            if (variables != null)
            {
                m_AvailableVariables = new ObservableCollectionImpl<MbusVariableModel>(
                    variables
                        .OrderBy(x => x.ValueInformationString)
                        .ThenBy(x => x.SubUnit)
                        .ThenBy(x => x.StorageNumber)
                        .ThenBy(x => x.Tariff));
            }
            else
            {
                m_AvailableVariables = new ObservableCollectionImpl<MbusVariableModel>();
            }

            // Evaluates the initial ImportAll and PartialImport state before the subscription
            // exists, because no item change has fired yet.
            OnImportChanged(null);

            // The subscription is kept so that OnDisposing can detach the Import handlers from
            // every item.
            m_ImportChangedSubscriptions = AllOrPartialLogicHelpers.CreateOnItemStateChangedSubscription(m_AvailableVariables, 
                "Import", OnImportChanged);
        }

        void OnImportChanged(MbusVariableModel obj)
        {
            // Per-item notifications are ignored while the ImportAll setter pushes a value into
            // every item. That setter stores the final state itself instead of re-evaluating after
            // each item.
            if (m_DeferImportUpdate) { return; }
            var old = m_ImportAll;
            // Both fields are written through the out parameters. Only ImportAll raises a change
            // notification, and only when its value differs.
            AllOrPartialLogicHelpers.EvaluateState(AvailableVariables, mv => mv.Import, out m_ImportAll, out m_PartialImport);
            if (old != m_ImportAll) { RaisePropertyChanged("ImportAll"); }
        }

        void UpdateResult()
        {
            HasResult = true;


            // ExtendedInfo is true only when the manufacturer, model and version strings are all
            // non-empty.
            ExtendedInfo = !String.IsNullOrEmpty(ManufacturerString) && !String.IsNullOrEmpty(ModelString) && !String.IsNullOrEmpty(VersionString);
        }

        #region Inputs

        /// <summary>
        /// These read-through properties cast Result on every access and have no setters or change
        /// notifications.
        /// </summary>
        public Byte Address { get { return ((ExploreMbusMeterResult) Result).Address; } }
        public String Manufacturer { get { return ((ExploreMbusMeterResult) Result).Manufacturer; } }
        public Int32 IdentNr { get { return ((ExploreMbusMeterResult) Result).IdentNr; } }
        public MbusMediumType Medium { get { return ((ExploreMbusMeterResult) Result).Medium; } }
        public String ManufacturerString { get { return ((ExploreMbusMeterResult) Result).ManufacturerString; } }
        public String ModelString { get { return ((ExploreMbusMeterResult) Result).ModelString; } }
        public String VersionString { get { return ((ExploreMbusMeterResult) Result).VersionString; } }

        public Boolean ExtendedInfo
        {
            get { return m_ExtendedInfo; }
            set { this.DoPropertyChange(ref m_ExtendedInfo, "ExtendedInfo", value); }
        }
        public ObservableCollectionImpl<MbusVariableModel> AvailableVariables
        {
            get { return m_AvailableVariables; }
        }
        
        #endregion

        #region Outputs

        public string Hint
        {
            get { return m_Hint; }
            set { this.DoPropertyChange(ref m_Hint, "Hint", value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { this.DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
        }


        public Boolean? ImportAll
        {
            get { return m_ImportAll; }
            set
            {
                // Example: setting null behaves like setting true, so every item gets Import true
                // and ImportAll becomes true. PartialImport is cleared because all items now
                // agree.
                try
                {
                    m_DeferImportUpdate = true;
                    bool resultState;
                    AllOrPartialLogicHelpers.SetAll(value, 
                        AvailableVariables, (variable, v) => variable.Import = v, out resultState);
                    this.DoPropertyChange(ref m_ImportAll, "ImportAll", (Boolean?)resultState);
                    PartialImport = false;
                }
                finally
                {
                    // The flag is reset in finally so that an item setter that throws does not
                    // leave OnImportChanged disabled.
                    m_DeferImportUpdate = false;
                }
            }
        }


        public bool PartialImport
        {
            get { return m_PartialImport; }
            set { this.DoPropertyChange(ref m_PartialImport, "PartialImport", value); }
        }


        #endregion

        #region Internal State

        string m_Hint;
        string m_ErrorMessage;
        bool m_DeferImportUpdate;
        Boolean? m_ImportAll;
        bool m_PartialImport;
        Boolean m_ExtendedInfo;
        ObservableCollectionImpl<MbusVariableModel> m_AvailableVariables;
        IDisposable m_ImportChangedSubscriptions;

        #endregion

        protected override void OnDisposing()
        {
            base.OnDisposing(); 

            // Disposing the subscription and then nulling the field stops a second OnDisposing
            // from calling Dispose again, which CollectionDisposable would answer with
            // ObjectDisposedException.
            if (m_ImportChangedSubscriptions != null)
            {
                m_ImportChangedSubscriptions.Dispose();
                m_ImportChangedSubscriptions = null;
            }
        }
        #region ICanClose interface

        public Boolean CanClose
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Holds the shared tri-state selection logic. SetAll writes one value into all items,
    /// EvaluateState derives an all, none or partial state back from them, and
    /// CreateOnItemStateChangedSubscription watches one property on every item.
    /// </summary>
    public static class AllOrPartialLogicHelpers
    {
        internal static void SetAll<TItem>(bool? value, IList<TItem> items, Action<TItem, bool> importSetter, out bool resultState)
        {
            // A null request is treated as true, and resultState reports the value that was
            // actually written.
            resultState = value ?? true;
            for (var i = 0; i < items.Count; i++)
            {
                importSetter(items[i], resultState);
            }
        }

        public static void EvaluateState<TItem>(IList<TItem> items, 
            Func<TItem, bool?> importGetter, out bool? state, out bool partial)
        {
            // A null or empty list reports false with no partial state.
            state = false;
            partial = false;
            if (items == null || items.Count == 0)
            {
                return;
            }

            var uniformResult = true;


            int first;
            // Items whose getter returns null are skipped. If every item returns null, the false
            // defaults stand.
            for (first = 0; first < items.Count; first++)
            {
                if (importGetter(items[first]).HasValue)
                {
                    break;
                }
            }

            if (first >= items.Count)
            {
                return;
            }

            var importValue = importGetter(items[first]).Value;
            // Later null values are ignored as well, and the first non-null value that differs
            // makes the result partial. Example: [null, true, true] gives state true and partial
            // false, while [true, null, false] gives state null and partial true.
            for (var i = first+1; i < items.Count; i++)
            {
                var item = importGetter(items[i]);
                if (item.HasValue && item.Value != importValue) { uniformResult = false; break; }
            }

            if (uniformResult)
            {
                partial = false;
                state = importValue;
            }
            else
            {
                partial = true;
                state = null;
            }
        }

        /// <summary>
        /// Holds one IDisposable per item, created by calling the factory once for each item, plus
        /// an optional collection-changed subscription. m_Locker keeps rebuilding and disposal from
        /// overlapping.
        /// </summary>
        private class CollectionDisposable : IDisposable
        {
            private readonly object m_Locker = new object();
            IDisposable[] m_ToDispose;
            bool m_Disposed;
            IDisposable m_CollectionSubscription;

            public static IDisposable Create<TItem>(IList<TItem> items, Func<TItem, IDisposable> factory)
            {
                var result = new CollectionDisposable();

                result.m_ToDispose = new IDisposable[items.Count];
                for (var i = 0; i < items.Count; i++)
                {
                    result.m_ToDispose[i] = factory(items[i]);
                }

                if (items is System.Collections.Specialized.INotifyCollectionChanged)
                {
                    // On any collection change, every per-item subscription is disposed and
                    // rebuilt for the whole current list, not only for added or removed items.
                    // After disposal the handler does nothing.
                    result.m_CollectionSubscription = WeakExtensions.AddCollectionChangedHandler(
                        (System.Collections.Specialized.INotifyCollectionChanged)items, (sender, args) =>
                            {
                                lock (result.m_Locker)
                                {
                                    if (result.m_Disposed) { return; }
                                    result.ClearToDispose();
                                    result.m_ToDispose = new IDisposable[items.Count];
                                    for (var i = 0; i < items.Count; i++)
                                    {
                                        result.m_ToDispose[i] = factory(items[i]);
                                    }
                                }
                            });
                }

                return result;
            }

            private void ClearToDispose()
            {
                // Disposes entries in reverse order of creation and skips any null entries a
                // factory returned.
                for (var i = m_ToDispose.Length-1; i >= 0; i--)
                {
                    var context = m_ToDispose[i];
                    if (context != null) { context.Dispose(); }
                }
            }

            #region Implementation of IDisposable

            void IDisposable.Dispose()
            {
                lock (m_Locker)
                {
                    // A second Dispose throws ObjectDisposedException instead of returning
                    // quietly.
                    if (m_Disposed) { throw new ObjectDisposedException(String.Empty); }
                    m_Disposed = true;

                    if (m_CollectionSubscription != null)
                    {
                        m_CollectionSubscription.Dispose();
                        m_CollectionSubscription = null;
                    }

                    ClearToDispose();
                }
            }

            #endregion
        }


        public static IDisposable CreateOnItemStateChangedSubscription<TItem>(IList<TItem> items, string propertyName,
            Action<TItem> onImportChanged)
            where TItem : System.ComponentModel.INotifyPropertyChanged
        {
            // Each item gets a handler registered for propertyName that calls onImportChanged. The
            // returned object disposes all of these handlers together.
            return CollectionDisposable.Create(items, 
                (i) => i.AddPropertyChangedHandler(onImportChanged, propertyName));
        }

        
    }
}
