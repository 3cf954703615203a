/*
 * Registers an editor for the HMP64M driver by returning that driver's GUID, and edits its
 * settings through modal dialogs. It edits a variable's hardware address through one form and the
 * driver's parameters through another. Each method first makes sure an HMP64M settings object
 * exists and creates a default one if needed. It then passes that object to its form. The form's
 * values are copied back only when the user confirms with OK.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M.Editor
{
    public class HMP64MEditor : IDriverEditor
    {
        public HMP64MEditor()
        {
        }

        #region IDriverEditor Members

        /// <summary>
        /// Reuses the driver's own GUID, which ties this editor to the HMP64M driver rather than to
        /// a separate identity.
        /// </summary>
        public Guid EditorGUID
        {
            get { return HMP64MDriver.DriverGUID; }
        }

        public bool SetCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_params,
                                                RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel,
                                                RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool res = false;

            // The "as" cast gives null for both a missing value and a value of another type, so
            // either case ends up replaced by a fresh default address.
            HMP64MHWAddress adr = comm_params.CommunicationParameters as HMP64MHWAddress;

            if (adr == null)
            {
                adr = new HMP64MHWAddress();
                // The new address is attached before the dialog opens, so comm_params keeps this
                // default address even if the user cancels.
                comm_params.CommunicationParameters = adr;
            }

            using (HMP64MAddressEditorForm address_f = new HMP64MAddressEditorForm(adr))
            {
                // Returns true only on OK. Cancel or close leaves res false, and the form's values
                // are not copied into adr.
                if (address_f.ShowDialog() == DialogResult.OK)
                {
                    address_f.GetData();
                    res = true;
                }
            }

            return res;
        }

        public bool HasDriverParameters
        {
            get { return true; }
        }

        public void SetDriverParameter(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver,
                                                RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel,
                                                object evaluation)
        {
            // A null DriverParameters is replaced with defaults. A non-null value must already be
            // HMP64MDriverParameters, or the direct cast below throws InvalidCastException.
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new HMP64MDriverParameters();
            }

            HMP64MDriverParameters driver_params = (HMP64MDriverParameters)driver.DriverParameters;

            using (HMP64MDriverParametersForm dp_f = new HMP64MDriverParametersForm(driver_params))
            {
                // GetControls runs only on OK, so cancelling leaves driver_params with whatever
                // values it had before, or the defaults just created.
                if (dp_f.ShowDialog() == DialogResult.OK)
                {
                    dp_f.GetControls();
                }
            }
        }

        #endregion
    }
}
