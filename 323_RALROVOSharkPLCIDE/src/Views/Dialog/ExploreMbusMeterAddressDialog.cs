/*
 * Backs the dialog where an MBUS meter address is entered. Every input setter writes its value
 * into the shared ExploreMbusMeterResult through UpdateResult. UpdateResult also sets HasResult,
 * which is true unless the address type is Secondary and IdentNr lies outside 0..99999999.
 * CanClose always returns false.
 */
using System;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ExploreMbusMeterAddressDialog : DialogLogicBase<DriverCommandCommissioningResult>, ApplicationModel.ICanClose
    {
        public ExploreMbusMeterAddressDialog(ExploreMbusMeterResult result)
        {
            // Result is assigned first because the property setters below call UpdateResult, which
            // writes into it.
            this.Result = result;

            Address = 1;
            IdentNr = 1;
            AddressType = MbusAddressType.Primary;

            UpdateResult();
        }

        #region Internal State

        MbusAddressType m_AddressType;
        byte m_Address;
        int m_IdentNr;
        string m_ErrorMessage;

        #endregion

        #region Outputs

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { this.DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
        }

        #endregion

        #region Inputs

        public byte Address { get { return m_Address; } set
        {
            m_Address = value;
            UpdateResult();
        } }

        public int IdentNr
        {
            get { return m_IdentNr; } set
        {
            m_IdentNr = value;
            UpdateResult();
        } }

        public MbusAddressType AddressType { get { return m_AddressType; } set
        {
            m_AddressType = value; 
            RaisePropertyChanged("AddressType");
            UpdateResult();
        } }

        #endregion

        #region Logic

        private void UpdateResult()
        {
            this.HasResult = true;

            // The cast assumes Result is an ExploreMbusMeterResult. If it is not, res is null and
            // the assignments throw.
            var res = Result as ExploreMbusMeterResult;
            res.Address = Address;
            res.IdentNr = IdentNr;
            res.AddressType = m_AddressType;

            if (AddressType == MbusAddressType.Secondary)
            {
                // Example: Secondary with IdentNr 100000000 sets the error text and clears
                // HasResult. A Primary address skips this check entirely.
                if (IdentNr < 0 || IdentNr > 99999999)
                {
                    ErrorMessage = GT._("Secondary address has to be in range 0..99999999 .");
                    HasResult = false;
                }
            }
}


        #endregion

        #region ICanClose interface

        public Boolean CanClose
        {
            get { return false; }
        }

        #endregion
    }
}
