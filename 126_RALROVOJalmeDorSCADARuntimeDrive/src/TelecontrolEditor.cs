/*
 * Edits Telecontrol server driver settings through modal Windows Forms dialogs. Each edit method
 * first makes sure a parameter object is attached, creating one when absent, then passes it to a
 * dialog and reads the values back only when the user confirms with OK.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;




namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer.Editor
{
    public class TelecontrolEditor : IDriverEditor
    {
		
        public TelecontrolEditor()
        {
           
        }

        #region IDriverEditor Members

        public Guid EditorGUID
        {
            // The editor identifies itself with the driver's own GUID, which ties it to that
            // driver.
            get { return TelecontrolServerDriver.DriverGUID; }
        }

		public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
           
			bool res = false;

            // create the object for communication parameters. It will be used for dialog box.
			TelecontrolServerHWAddress p = comm_params.CommunicationParameters as TelecontrolServerHWAddress;
            // A missing or differently typed parameter object is replaced by a new one. The
            // replacement stays on the variable even if the dialog is then cancelled.
            if (p == null)
            {
				p = new TelecontrolServerHWAddress();
                comm_params.CommunicationParameters = p;
            }

			using (TelecontrolAddressEditorForm f = new TelecontrolAddressEditorForm(p))
			{
				// Only OK calls GetData and makes the method return true; any other dialog result
				// returns false.
				if (f.ShowDialog() == DialogResult.OK)
				{
					f.GetData();
					res = true;
				}
			}


			return res;
        }

		public bool HasDriverParameters
        {
            get { return true; }
        }

        /// <summary>
        /// A DriverParameters value of another type makes the cast below throw
        /// InvalidCastException. Edited values are read back only on OK.
        /// </summary>
        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
			// check if driver parameters exist in configuration
            if (driver.DriverParameters == null)
            {
			    // if not, create new one
                driver.DriverParameters = new TelecontrolServerDriverParameters();
            }

			// create parameters editor 
			TelecontrolServerDriverParameters parameters = (TelecontrolServerDriverParameters)driver.DriverParameters;
			
			using (TelecontrolDriverParametersForm form = new TelecontrolDriverParametersForm(parameters))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.GetControls();
                }
			}
        }
        #endregion

    }
}
