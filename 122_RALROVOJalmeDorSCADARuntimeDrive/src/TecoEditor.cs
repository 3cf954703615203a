/*
 * Provides the editing side of a driver: it reports the driver's identifier and opens modal
 * dialogs for per-variable addresses and driver-wide parameters. Each entry point first attaches a
 * default parameter object when none exists, then hands it to a form whose data is collected only
 * when the user confirms with OK.
 */
using System;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Teco
{
    namespace Editor
    {
        public class TecoEditor : RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.IDriverEditor
        {
            #region IDriverEditor
            public Guid EditorGUID
            {
                get { return TecoDriver.DriverGUID; }
            }
            public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
            {
                bool changed = false;
                // The as-cast yields null both when nothing is set and when another type is
                // attached; either way a fresh address replaces it.
                TecoAddress a = comm_params.CommunicationParameters as TecoAddress;
                if (a == null)
                {
                    a = new TecoAddress();
                    comm_params.CommunicationParameters = a;
                }
                using (TecoAddressEditor f = new TecoAddressEditor(a, true))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        f.GetData();
                        // Only OK reports true; cancelling returns false.
                        changed = true;
                    }
                }
                return changed;
            }
            public bool HasDriverParameters
            {
                get { return true; }
            }
            /// <summary>
            /// Returns nothing, so callers get no signal whether parameters changed.
            /// </summary>
            public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
            {
                if (driver.DriverParameters == null)
                {
                    driver.DriverParameters = new TecoDriverParameters();
                }
                // This direct cast throws if parameters of another type are already attached,
                // unlike the address path above.
                TecoDriverParameters p = (TecoDriverParameters)driver.DriverParameters;
                using (TecoDriverParametersForm f = new TecoDriverParametersForm(p))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        f.GetControls();
                    }
                }
            }
            #endregion
        }
    }
}
