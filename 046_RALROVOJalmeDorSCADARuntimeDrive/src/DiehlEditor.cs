/*
 * Lets the user edit Diehl driver settings in modal WinForms dialogs. EditorGUID reports the Diehl
 * driver's own GUID. The two Set methods first make sure the variable or driver holds a Diehl
 * parameter object, creating one if needed, and then open a dialog on that object. The dialog
 * writes its fields back only when the user presses OK.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl.Editor
{
    public class DiehlEditor : IDriverEditor
    {
        public DiehlEditor()
        {
        }

        public Guid EditorGUID
        {
            // No GUID of its own: the editor reuses DiehlDriver.DriverGUID.
            get { return DiehlDriver.DriverGUID; }
        }

        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool result = false;
            // The as-cast gives null when no parameters are set and also when they are of another
            // type; in both cases a new DiehlAddress replaces them, and it stays attached even if
            // the dialog is cancelled.
            DiehlAddress da = comm_params.CommunicationParameters as DiehlAddress;
            if (da == null)
            {
                da = new DiehlAddress();
                comm_params.CommunicationParameters = da;
            }
            using (DiehlAddressEditor dae = new DiehlAddressEditor(da))
            {
                // Only OK copies the dialog's values into da and returns true; Cancel or closing
                // the window returns false.
                if (dae.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    dae.GetData();
                    result = true;
                }
            }
            return result;
        }

        public bool HasDriverParameters
        {
            // Always true, so callers are told that driver parameters exist.
            get { return true; }
        }

        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new DiehlDriverParameters();
            }
            // A direct cast: if DriverParameters already holds a non-Diehl object, this throws
            // InvalidCastException instead of replacing it.
            DiehlDriverParameters dfp = (DiehlDriverParameters)driver.DriverParameters;
            using (DiehlDriverParametersForm dfpeditor = new DiehlDriverParametersForm(dfp))
            {
                if (dfpeditor.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The method returns nothing, so its caller cannot tell OK from Cancel.
                    dfpeditor.GetControls();
                }
            }
        }
    }
}
