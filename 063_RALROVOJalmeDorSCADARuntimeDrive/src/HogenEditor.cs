/*
 * Provides the editor for the Hogen driver. Its GUID is the driver's own. Each of its two methods
 * opens a modal form over a parameter object, creating that object first if none exists. The form
 * is disposed afterwards and copies its edits back only when closed with OK.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Hogen.Editor
{
    public class HogenEditor : IDriverEditor
    {
        public HogenEditor()
        {
        }

        #region IDriverEditor Members

        public Guid EditorGUID
        {
            get { return HogenDriver.DriverGUID; }
        }

        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool retValue = false;
            // The as cast gives null both when nothing is set and when some other type is set. In
            // either case a new HogenAddress replaces it before the dialog opens, so even a
            // cancelled dialog leaves that new address attached.
            HogenAddress targetAddress = comm_params.CommunicationParameters as HogenAddress;

            if (targetAddress == null)
            {
                targetAddress = new HogenAddress();
                comm_params.CommunicationParameters = targetAddress;
            }
            using (HogenAddressEditor hae = new HogenAddressEditor(targetAddress))
            {
                // Only OK copies the form's values into the address through GetData and makes the
                // method return true; Cancel returns false.
                if (hae.ShowDialog() == DialogResult.OK)
                {
                    hae.GetData();
                    retValue = true;
                }
            }
            return retValue;
        }

        public bool HasDriverParameters
        {
            get { return true; }
        }

        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
                driver.DriverParameters = new HogenDriverParameters();
            // Unlike the as cast above, this direct cast throws InvalidCastException if
            // DriverParameters holds another type.
            HogenDriverParameters driverParameters = (HogenDriverParameters) driver.DriverParameters;

            using (HogenDriverParametersForm hdp = new HogenDriverParametersForm(driverParameters))
            {
                if (hdp.ShowDialog() == DialogResult.OK)
                {
                    hdp.GetControls();
                }
            }
        }

        #endregion
    }
}
