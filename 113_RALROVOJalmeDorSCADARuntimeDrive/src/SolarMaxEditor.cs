/*
 * Edits SolarMax driver settings through modal dialogs, one for a variable's communication address
 * and one for driver-wide parameters. Each edit method first makes sure a parameter object of the
 * right type is attached, creating a default one when needed, then passes it to its dialog. Values
 * are copied back from the dialog only when the user closes it with OK.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax.Editor
{
    public class SolarMaxEditor : IDriverEditor
    {
        public SolarMaxEditor()
        {
        }

        public System.Guid EditorGUID
        {
            get
            {
                // Returns the driver's own GUID, so this editor and SolarMaxDriver share one
                // identifier.
                return RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax.SolarMaxDriver.DriverGUID;
            }
        }

        public bool SetCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_params, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool ret = false;
            // A missing or differently typed parameter object is replaced by a default
            // SolarMaxAddress, and that replacement stays on comm_params even if the dialog is
            // cancelled.
            SolarMaxAddress addr = comm_params.CommunicationParameters as SolarMaxAddress;
            if (addr == null)
            {
                addr = new SolarMaxAddress();
                comm_params.CommunicationParameters = addr;
            }

            using (SolarMaxAddressEditor p = new SolarMaxAddressEditor(addr))
            {
                // Only OK copies the dialog's fields into addr and yields true; closing the dialog
                // any other way returns false.
                if (p.ShowDialog() == DialogResult.OK)
                {
                    p.GetControls(addr);
                    ret = true;
                }
            }
            return ret;
        }
        #region Driver parameters

        public bool HasDriverParameters
        {
            get { return true; }
        }

        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, Object evaluation)
        {
            if (driver.DriverParameters == null)
                driver.DriverParameters = new SolarMaxDriverParams();
            SolarMaxDriverParams p = driver.DriverParameters as SolarMaxDriverParams;
            using (ParamsEditor pe = new ParamsEditor(p))
            {
                // Values are read back only on OK, and the method reports nothing to the caller
                // either way.
                if (pe.ShowDialog() == DialogResult.OK)
                    pe.GetControls();
            }
        }

        #endregion Driver parameters
    }
}
