/*
 * View model for choosing how an M-Bus meter is addressed, either by primary address or by
 * secondary identification number. Every setter of Address, IdentNr and AddressType copies all
 * three values into the shared CreateMbusMeterResult and revalidates, so the result keeps
 * mirroring the dialog.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class CreateMbusMeterAddressDialog : RALROVO.ApplicationModel.View.Dialog.DialogLogicBase<DriverCommandCommissioningResult>
    {
        private MbusAddressType m_AddressType;
        private byte            m_Address;
        private int             m_IdentNr;

        private string m_ErrorMessage;

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
        }

        public byte Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
                UpdateResult();
            }
        }

        public int IdentNr
        {
            get
            {
                return m_IdentNr;
            }
            set
            {
                m_IdentNr = value;
                UpdateResult();
            }
        }

        public MbusAddressType AddressType
        {
            get
            {
                return m_AddressType;
            }
            set
            {
                m_AddressType = value;
                RaisePropertyChanged("AddressType");
                UpdateResult();
            }
        }

        /// <summary>
        /// Result must be assigned before the property setters run, because each setter calls
        /// UpdateResult, which writes into it.
        /// </summary>
        public CreateMbusMeterAddressDialog(CreateMbusMeterResult result)
        {
            Result = result;
            Address      = 1;
            IdentNr      = 1;
            AddressType  = MbusAddressType.Primary;
            UpdateResult();
        }

        /// <summary>
        /// Marks the result usable, except under secondary addressing with an identification number
        /// outside 0..99999999: then it sets an error message and clears HasResult, so 100000000 is
        /// rejected. Primary addresses are limited to 0..255 by their byte type.
        /// </summary>
        private void UpdateResult()
        {
            HasResult = true;

            var mbusResult = Result as CreateMbusMeterResult;
            mbusResult.Address     = this.Address;
            mbusResult.IdentNr     = this.IdentNr;
            mbusResult.AddressType = m_AddressType;

            if (AddressType == MbusAddressType.Secondary)
            {
                if (IdentNr < 0 || IdentNr > 99999999)
                {
                    ErrorMessage = GT._("Secondary address has to be in range 0..99999999 .");
                    HasResult    = false;
                }
            }
        }
    }
}
