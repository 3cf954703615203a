/*
 * Provides the design-time editing for this driver, tied to it by returning the driver's GUID.
 * Each method first creates and attaches a default settings object when none exists, then edits
 * that stored object through a modal form.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarlogMeteo.Editor
{
    public class SolarlogMeteoEditor : IDriverEditor
    {
        #region Constructor
        public SolarlogMeteoEditor()
        {
        }
        #endregion

        #region IDriverEditor Members
        public Guid EditorGUID
        {
            get { return SolarlogMeteoDriver.DriverGUID; }
        }

        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool result = false;
            // The "as" cast gives null both when no parameters are set and when they are another
            // type; either way a new address replaces them.
            SolarlogMeteoHWAddress address = 
                comm_params.CommunicationParameters as SolarlogMeteoHWAddress;
            if (address == null)
            {
                address = new SolarlogMeteoHWAddress();
                comm_params.CommunicationParameters = address;
            }
            using (SolarlogMeteoAddressEditorForm editor = new SolarlogMeteoAddressEditorForm(address))
                if (editor.ShowDialog() == DialogResult.OK)
                {
                    editor.GetData();
                    result = true;
                }
            return result;
        }
        public bool HasDriverParameters
        {
            get { return true; }
        }
        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
                driver.DriverParameters = new SolarlogMeteoDriverParameters();

            // Unlike the "as" cast above, this cast throws if the existing parameters are of
            // another type.
            SolarlogMeteoDriverParameters par = (SolarlogMeteoDriverParameters)driver.DriverParameters;
            // Nothing is returned, so callers cannot tell whether the dialog was accepted or
            // cancelled.
            using (SolarlogMeteoDriverParametersForm F = new SolarlogMeteoDriverParametersForm(par))
                if (F.ShowDialog() == DialogResult.OK)
                    F.GetControls();
        }
        #endregion
    }
}
