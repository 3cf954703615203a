/*
 * Edits, through modal dialogs, the hardware address of a communication variable and the
 * driver-wide parameters of the PecontSSK driver. Each entry point creates its parameter object if
 * none exists and attaches it before the dialog opens. The form's read-back method is called only
 * when the user confirms with OK.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.PecontSSK.Editor
{
    public class PecontSSKEditor:IDriverEditor
    {
        public PecontSSKEditor() { }

        /// <summary>
        /// Returns the driver's own GUID, which pairs this editor with that driver.
        /// </summary>
        public Guid EditorGUID
        {
            get { return PecontSSKDriver.DriverGUID; }
        }


        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool result = false;
            // A missing address, or one of any other type, is replaced by a new default address.
            PecontSSKHWAddress m_address = comm_params.CommunicationParameters as PecontSSKHWAddress;

            if (m_address == null)
            {
                m_address = new PecontSSKHWAddress();
                // The new address stays attached even if the dialog is cancelled.
                comm_params.CommunicationParameters = m_address;
            }

            using (PecontSSKAddressEditorForm m_form = new PecontSSKAddressEditorForm(m_address))
            {
                if (m_form.ShowDialog() == DialogResult.OK)
                {
                    m_form.GetData();
                    result = true;
                }
            }

            // True only when the dialog closed with OK.
            return result;
        }


        public bool HasDriverParameters
        {
            get { return true; }
        }

        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new PecontSSKDriverParameters();
            }
            // Throws InvalidCastException if DriverParameters holds another type.
            PecontSSKDriverParameters m_parameters = (PecontSSKDriverParameters)driver.DriverParameters;

            using (PecontSSKDriverParametersForm m_form = new PecontSSKDriverParametersForm(m_parameters))
            {
                if (m_form.ShowDialog() == DialogResult.OK)
                {
                    m_form.GetControls();
                }
            }
        }
    }
}
