/*
 * Lets a user edit, through modal dialogs, a variable's telecontrol hardware address and the
 * driver-wide telecontrol parameters. Each path first makes sure a parameter object exists,
 * attaching a new default one when absent, then opens a form bound to it and copies the form's
 * values back only when the dialog ends with OK.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient.Editor
{
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class TelecontrolEditor : IDriverEditor
    {
        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool accepted = false;
            // The as cast gives null both when nothing is set and when the parameters are of
            // another type, so either case is replaced by a fresh address.
            TelecontrolClientHWAddress communicationParameters = comm_params.CommunicationParameters as TelecontrolClientHWAddress;
            if (communicationParameters == null)
            {
                communicationParameters = new TelecontrolClientHWAddress();
                comm_params.CommunicationParameters = communicationParameters;
            }
            using (TelecontrolAddressEditorForm form = new TelecontrolAddressEditorForm(communicationParameters))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.GetData();
                    // On Cancel, a default address created above stays attached to comm_params,
                    // but false is returned.
                    accepted = true;
                }
            }
            return accepted;
        }

        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new TelecontrolClientDriverParameters();
            }
            // A direct cast, so parameters of another type throw InvalidCastException here instead
            // of being replaced.
            TelecontrolClientDriverParameters driverParameters = (TelecontrolClientDriverParameters) driver.DriverParameters;
            using (TelecontrolDriverParametersForm form = new TelecontrolDriverParametersForm(driverParameters))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.GetControls();
                }
            }
        }

        public bool HasDriverParameters
        {
            get
            {
                return true;
            }
        }

        public Guid EditorGUID
        {
            get
            {
                // Returns the driver's own identifier, which ties this editor to that driver.
                return TelecontrolClientDriver.DriverGUID;
            }
        }
    }
}
