/*
 * Provides the configuration editor for the Fronius driver, identified by that driver's GUID. Each
 * setter ensures the target object holds a Fronius-typed parameter object, then edits it through a
 * modal form whose changes are read back only after OK.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius.Editor
{
    public class FroniusEditor : IDriverEditor
    {
        public FroniusEditor()
            : base()
        {

        }

        public Guid EditorGUID
        {
            get
            {
                return FroniusDriver.DriverGUID;
            }
        }

        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool result = false;
            // The "as" cast yields null both when no parameters exist and when they are another
            // type, so either case gets a fresh address.
            FroniusHWAddress addr = comm_params.CommunicationParameters as FroniusHWAddress;
            if (addr == null)
            {
                addr = new FroniusHWAddress();
                // The new address is stored before the dialog opens, so it stays attached even if
                // the user cancels.
                comm_params.CommunicationParameters = addr;
            }
            using (FroniusAddressEditorForm propForm = new FroniusAddressEditorForm(addr))
            {
                DialogResult dlgRes = propForm.ShowDialog();
                if (dlgRes == DialogResult.OK)
                {
                    propForm.GetData();
                    // The true result reports to the caller that the address was accepted.
                    result = true;
                }
            }
            return result;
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
                driver.DriverParameters = new FroniusDriverParameters();
            }
            // Unlike the "as" above, this direct cast throws if existing parameters are not
            // FroniusDriverParameters.
            FroniusDriverParameters drv_params = (FroniusDriverParameters)driver.DriverParameters;
            using (FroniusDriverParametersForm dlg = new FroniusDriverParametersForm(drv_params))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The method returns nothing, so the caller cannot tell OK from cancel.
                    dlg.GetControls();
                }
            }
        }
    }
}
