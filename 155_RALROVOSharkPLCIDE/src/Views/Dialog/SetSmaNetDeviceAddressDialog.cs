/*
 * Holds the serial number and new address entered for a SmaNet device on a channel. Both values
 * start at 1 and are copied into a SetSmaNetDeviceAddressResult on every change.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class SetSmaNetDeviceAddressDialog : DialogLogicBase<SetSmaNetDeviceAddressResult>
    {
        private string m_ErrorMessage;
        public string ErrorMessage { get { return m_ErrorMessage; } set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); } }

        private uint m_SerialNumber;
        /// <summary>
        /// Both setters write into Result, so the constructor creates Result before assigning the
        /// defaults.
        /// </summary>
        public uint SerialNumber { get { return m_SerialNumber; } set { m_SerialNumber = value; UpdateResult(); } }

        private ushort m_Address;
        public ushort Address { get { return m_Address; } set { m_Address = value; UpdateResult(); } }

        public SetSmaNetDeviceAddressDialog(Item channel)
        {
            Result = new SetSmaNetDeviceAddressResult();
            Result.Channel = channel;
            SerialNumber = 1;
            Address = 1;
            UpdateResult();
        }

        private void UpdateResult()
        {
            // Every update marks the dialog as having a result, whatever the values are.
            HasResult = true;
            Result.SerialNumber = SerialNumber;
            Result.Address = Address;
        }
    }
}
