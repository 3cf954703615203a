/*
 * Holds the serial number typed in for a new SmaNet device and mirrors it into a
 * CreateSmaNetDeviceResult tied to the chosen channel item. The dialog counts as having a result
 * from the moment it is built.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class CreateSmaNetDeviceAddressDialog : DialogLogicBase<CreateSmaNetDeviceResult>
    {
        private string m_ErrorMessage;
        public string ErrorMessage { get { return m_ErrorMessage; } set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); } }

        private uint m_SerialNumber;
        public uint SerialNumber
        {
            get { return m_SerialNumber; }
            // Setting the number writes it straight into Result, so Result must already exist; the
            // constructor creates it before assigning the default of 1.
            set { m_SerialNumber = value; UpdateResult(); }
        }

        public CreateSmaNetDeviceAddressDialog(Item channel)
        {
            Result = new CreateSmaNetDeviceResult();
            Result.ItemChannel = channel;
            SerialNumber = 1;
            UpdateResult();
        }

        private void UpdateResult()
        {
            // HasResult is set true on every update, so any number, including zero, counts as a
            // result.
            HasResult = true;
            Result.SerialNumber = SerialNumber;
        }
    }
}
