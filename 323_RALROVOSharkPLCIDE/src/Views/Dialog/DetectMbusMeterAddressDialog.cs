/*
 * Dialog logic that collects the address range and address type for an M-Bus meter search. Every
 * change is written straight into the shared DetectMbusMeterResult passed to its constructor. Each
 * setter calls UpdateResult, so the result object mirrors the current inputs and HasResult stays
 * true. EnableRanges tells the view that the range inputs apply only to primary addressing.
 */
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.ViewModelWizard;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.DialogViewModel;
using System;
using RALROVO.SharkPLC.IDE.Rpc.MbusTasks;
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectMbusMeterAddressDialog :
        DialogLogicBase<DriverCommandCommissioningResult>, RALROVO.ApplicationModel.ICanClose
    {
        #region real properties

        private MbusAddressType m_AddressType;
        private Byte m_StartAddress;
        private Byte m_EndAddress;

        /// <summary>
        /// True only for primary addressing. The AddressType setter raises this property's change
        /// so that bound range inputs enable or disable.
        /// </summary>
        public bool EnableRanges
        {
            get
            {
                return this.m_AddressType == MbusAddressType.Primary;
            }
        }


        public Byte StartAddress
        {
            get
            {
                return m_StartAddress;
            }
            set
            {
                m_StartAddress = value;
                this.UpdateResult();
            }
        }

        public Byte EndAddress
        {
            get
            {
                return m_EndAddress;
            }
            set
            {
                m_EndAddress = value;
                this.UpdateResult();
            }
        }

        public MbusAddressType AddressType
        {
            get
            {
                return this.m_AddressType;
            }
            set
            {
                this.m_AddressType = value;
                this.UpdateResult();
                this.RaisePropertyChanged("EnableRanges");
            }
        }

        #endregion
        #region constructors
        /// <summary>
        /// Result is assigned first because each setter below calls UpdateResult, which writes into
        /// it. The defaults are a range of 1 to 10 with primary addressing.
        /// </summary>
        public DetectMbusMeterAddressDialog(DetectMbusMeterResult result)
        {
            this.Result = result;
            this.StartAddress = 1;
            this.EndAddress = 10;
            this.AddressType = MbusAddressType.Primary;
            this.UpdateResult();
        }
        #endregion
        #region methods
        private void UpdateResult()
        {
            this.HasResult = true;
            // The cast relies on Result holding the DetectMbusMeterResult given to the
            // constructor.
            DetectMbusMeterResult result = (this.Result as DetectMbusMeterResult);
            result.StartAddress = this.StartAddress;
            result.EndAddress = this.EndAddress;
            result.AddressType = this.m_AddressType;
        }
        #endregion

        /// <summary>
        /// Always false, reported through ICanClose.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return false;
            }
        }
    }
}
