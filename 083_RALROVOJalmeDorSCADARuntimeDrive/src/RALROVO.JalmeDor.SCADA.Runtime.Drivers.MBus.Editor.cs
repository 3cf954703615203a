/*
 * Provides design-time editing for the M-Bus driver by opening modal forms where a user edits a
 * communication variable's hardware address and the driver's parameters. Each method first creates
 * and attaches a default parameter object if none exists, then acts on the dialog's result only
 * when it returns OK.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus.Editor
{
    public class MBusEditor : IDriverEditor
    {
        #region Public Methods
        public MBusEditor()
        {
        }

        #endregion
        #region IDriverEditor Members

        public Guid EditorGUID
        {
            // Reuses the driver's GUID, which ties this editor to the M-Bus driver.
            get { return MBusDriverImplementation.DriverGUID; }
        }


        public bool SetCommunicationParameters(CommunicationVariable comm_variable , RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool success = false;

            using (MBusEditorForm form = new MBusEditorForm())
            {

                // The cast yields null when the parameters are missing or of another type, and
                // either case gets a fresh default.
                MBusHWAddress param = comm_variable.CommunicationParameters as MBusHWAddress;

                if (param == null)
                {
                    param = new MBusHWAddress();
                    // Attached before the dialog opens, so a cancelled dialog still leaves the
                    // variable holding this default address.
                    comm_variable.CommunicationParameters = param;
                }

                form.EditedMBusHWAddress = param;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    comm_variable.CommunicationParameters = form.EditedMBusHWAddress;
                    success = true;
                }
            }
            // True only when the dialog returns OK, and false on cancel or close.
            return success;
        }

        public bool HasDriverParameters
        {
            get { return true; }
        }

        public void SetDriverParameter(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                // Stored on the driver before the dialog opens, so the driver keeps these defaults
                // even if the dialog is cancelled.
                driver.DriverParameters = new MBusDriverParameters();  
            }
            // A direct cast throws InvalidCastException if the driver holds parameters of another
            // type.
            MBusDriverParameters parameters = (MBusDriverParameters)driver.DriverParameters;

            using (MBusDriverParametersForm form = new MBusDriverParametersForm(parameters))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Runs only on OK, after the dialog closes but before the form is disposed.
                    form.GetControls();
                }
            }
        }

        #endregion
    }
}
