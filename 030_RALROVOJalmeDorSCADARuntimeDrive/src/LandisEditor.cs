/*
 * Opens the Aurora editing dialogs for the driver identified by AuroraDriver.DriverGUID.
 * SetCommunicationParameters edits one variable's AuroraHWAddress through AuroraAddressForm, and
 * SetDriverParameter edits the driver-wide AuroraDriverParameters through DriverParametersForm.
 * Each form's values are copied out only when its dialog returns OK.
 */
using System;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora.Editor
{
    public class LandisEditor : RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.IDriverEditor
    {
        public Guid EditorGUID
        {
            get { return AuroraDriver.DriverGUID; }
        }

        public bool SetCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_params, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool ok = false;

            AuroraHWAddress auroraAddress = comm_params.CommunicationParameters as AuroraHWAddress;

            // A variable without an Aurora address gets a default one attached before the dialog
            // opens, so that default stays attached even if the user cancels.
            if (auroraAddress == null)
            {
                auroraAddress = new AuroraHWAddress();
                comm_params.CommunicationParameters = auroraAddress;
            }

            // auroraParams is null when the driver holds no parameters or parameters of another
            // type.
            AuroraDriverParameters auroraParams = driver.DriverParameters as AuroraDriverParameters;

            using (AuroraAddressForm form = new AuroraAddressForm(auroraAddress, auroraParams))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.GetData();
                    ok = true;
                }
            }
            
            // True only after OK, once GetData has written the form's values into the address.
            return ok;
        }


        #region IDriverEditor Members


        public bool HasDriverParameters
        {
            get 
            {
                return true;
            }
        }

        public void SetDriverParameter(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, object evaluation)
        {
            // Creates default parameters on first use so the cast below has an object to work
            // with; a non-null value of another type would make the cast throw
            // InvalidCastException.
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new AuroraDriverParameters();                
            }

            AuroraDriverParameters auroraParams = (AuroraDriverParameters)driver.DriverParameters;
            using (DriverParametersForm form = new DriverParametersForm(auroraParams))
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
