/*
 * Lets the user pick which detected meter variables to import, with a tri-state select-all
 * control. The variable list comes from the shared CreateMbusMeterResult and is sorted. A
 * subscription watches each variable's Import flag so that ImportAll and PartialImport follow
 * individual changes. Setting ImportAll pushes one value to every variable while a defer flag
 * suppresses the per-item callbacks, and the subscription is released when the dialog is disposed.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Plain record of one meter row: its identification data plus Import and Create flags.
    /// </summary>
    public class DetectedMbusMeter
    {
        public bool Import { get; set; }

        public bool Create { get; set; }

        public byte Address { get; set; }

        public int IdentNr { get; set; }

        public string Manufacturer { get; set; }

        public byte Version { get; set; }

        public MbusMediumType Medium { get; set; }
    }


    public class CreateMbusMeterFoundDialog : DialogLogicBase<DriverCommandCommissioningResult>, ILocallyCommandable, ICommandable
    {
        private string                                  m_Hint;
        private string                                  m_ErrorMessage;
        /// <summary>
        /// True while ImportAll is writing to all variables, so OnImportChanged ignores the
        /// per-item notifications this causes.
        /// </summary>
        private bool                                    m_DeferImportUpdate;
        private bool?                                   m_ImportAll;
        private bool                                    m_PartialImport;
        private ObservableCollectionImpl<MbusVariableModel> m_AvailableVariables;
        private IDisposable                             m_ImportChangedSubscriptions;

        /// <summary>
        /// Read from the shared result on each access, so it shows whatever the progress dialog
        /// stored there.
        /// </summary>
        public string Manufacturer
        {
            get { return (Result as CreateMbusMeterResult).Manufacturer; }
        }

        public int IdentNr
        {
            get { return (Result as CreateMbusMeterResult).IdentNr; }
        }

        public MbusMediumType Medium
        {
            get { return (Result as CreateMbusMeterResult).Medium; }
        }

        public ObservableCollectionImpl<MbusVariableModel> AvailableVariables
        {
            get { return m_AvailableVariables; }
        }

        public string Hint
        {
            get { return m_Hint; }
            set { DoPropertyChange(ref m_Hint, "Hint", value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
        }

        public bool? ImportAll
        {
            get { return m_ImportAll; }
            set
            {
                // Applies the value to each variable's Import flag, stores the resulting all-state
                // from SetAll and clears PartialImport. The finally resets the defer flag even if
                // SetAll throws.
                try
                {
                    m_DeferImportUpdate = true;
                    bool all;
                    AllOrPartialLogicHelpers.SetAll(value, AvailableVariables, (va, v) => va.Import = v, out all);
                    DoPropertyChange(ref m_ImportAll, "ImportAll", (bool?)all);
                    PartialImport = false;
                }
                finally
                {
                    m_DeferImportUpdate = false;
                }
            }
        }

        public bool PartialImport
        {
            get { return m_PartialImport; }
            set { DoPropertyChange(ref m_PartialImport, "PartialImport", value); }
        }

        public CreateMbusMeterFoundDialog(CreateMbusMeterResult result)
        {
            Result = result;
            InitVariableList();
            Hint = GT._("Select variables");

            UpdateResult();
        }

        private void InitVariableList()
        {
            var availableVariables = (Result as CreateMbusMeterResult).AvailableVariables;

            if (availableVariables != null)
            {
                // Sorted by value information text, then sub-unit, storage number and tariff; a
                // null source list gives an empty collection instead.
                m_AvailableVariables = new ObservableCollectionImpl<MbusVariableModel>(availableVariables.OrderBy(x => x.ValueInformationString).ThenBy(x => x.SubUnit).ThenBy(x => x.StorageNumber).ThenBy(x => x.Tariff));
            }
            else
            {
                m_AvailableVariables = new ObservableCollectionImpl<MbusVariableModel>();
            }

            // Evaluates the initial select-all state before subscribing, so the checkbox matches
            // the incoming Import flags.
            OnImportChanged(null);
            m_ImportChangedSubscriptions = AllOrPartialLogicHelpers.CreateOnItemStateChangedSubscription<MbusVariableModel>(m_AvailableVariables, "Import", OnImportChanged);
        }

        private void OnImportChanged(MbusVariableModel obj)
        {
            if (m_DeferImportUpdate)
            {
                return;
            }

            var oldAll = m_ImportAll;
            // EvaluateState writes both fields directly without notification; ImportAll is
            // announced afterwards, and only when its value changed.
            AllOrPartialLogicHelpers.EvaluateState(AvailableVariables, mv => (bool?)mv.Import, out m_ImportAll, out m_PartialImport);

            if (oldAll != m_ImportAll)
            {
                RaisePropertyChanged("ImportAll");
            }
        }

        /// <summary>
        /// Any selection is accepted, including one with no variables chosen.
        /// </summary>
        private void UpdateResult()
        {
            HasResult = true;
        }

        protected override void OnDisposing()
        {
            base.OnDisposing();
            // Setting the field to null makes a second dispose do nothing.
            if (m_ImportChangedSubscriptions != null)
            {
                m_ImportChangedSubscriptions.Dispose();
                m_ImportChangedSubscriptions = null;
            }
        }
    }
}
