/*
 * Shows the Vantage dialogs for a variable's communication address and for the driver-wide
 * parameters. Each method first makes sure a parameter object of the right type exists, then reads
 * the modal dialog back only on OK.
 */
using System;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.VantageMeteo.Editor
{
    public class VantageEditor : IDriverEditor
	{
		public VantageEditor() {}

        public System.Guid EditorGUID
        {
            get
            {
                // Returns the driver's own GUID, which matches this editor to that driver.
                return VantageDriver.DriverGUID;
            }
        }

		public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
		{
			bool retVal = false;

			VantageAddress adr = comm_params.CommunicationParameters as VantageAddress;
			// A missing or differently typed value is replaced before the dialog opens, so the new
			// default address stays even if the user cancels.
			if (adr == null)
			{
				adr = new VantageAddress();
				comm_params.CommunicationParameters = adr;
			}

			using (VantageAddressEditor editor = new VantageAddressEditor(adr))
			{
				if (editor.ShowDialog() == DialogResult.OK)
				{
					editor.GetControls(adr);
					retVal = true;
				}
			}

			return retVal;
		}

		public bool HasDriverParameters
		{
			get 
			{ 
				return true; 
			}
		}

		public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
		{
			if (driver.DriverParameters == null)
			{
				driver.DriverParameters = new VantageDriverParams();
			}

			// A non-null value of another type makes this cast throw.
			VantageDriverParams prms = (VantageDriverParams)driver.DriverParameters;
			using (ParamsEditor editor = new ParamsEditor(prms))
			{
				if (editor.ShowDialog() == DialogResult.OK)
				{
					editor.GetControls();
				}
			}
		}
	}
}
