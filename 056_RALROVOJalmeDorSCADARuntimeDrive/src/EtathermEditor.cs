/*
 * Provides the editing dialogs for an Etatherm driver: one for a variable's hardware address and
 * one for the driver-wide parameters. Each method first makes sure a parameter object exists,
 * attaching a new one if it is missing. It then passes that object to a modal form and calls the
 * form's GetData or GetControls method only when the user confirms with OK.
 */
using System;

using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Etatherm.Editor
{
    public class EtathermEditor : IDriverEditor
    {
        #region IDriverEditor メンバ

        /// <summary>
        /// Returns the Etatherm driver's GUID, which ties this editor to that driver.
        /// </summary>
        public Guid EditorGUID
        {
            get { return EtathermDriver.DriverGUID; }
        }

        public bool SetCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_params, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool result=false;
            // The as cast gives null when no parameters are set or they are of another type. In
            // either case a new address object replaces them, and it stays attached even if the
            // dialog is cancelled.
            EtathermHWAddress p_address = comm_params.CommunicationParameters as EtathermHWAddress;
            if (p_address == null)
            {
                p_address = new EtathermHWAddress();
                comm_params.CommunicationParameters = p_address;
            }
            using (EtathermAddressEditorForm form = new EtathermAddressEditorForm(p_address))
            {
                // The method returns true only on OK; any other dialog result leaves it false.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.GetData();
                    result = true;
                }
            }
            return result;
        }

        public bool HasDriverParameters
        {
            get { return true; }
        }

        public void SetDriverParameter(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, object evaluation)
        {
            //バラメータが存在しない場合は、作成する
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new EtathermDriverParameters();
            }
            // This direct cast throws InvalidCastException if the existing parameters are of
            // another type.
            EtathermDriverParameters param = (EtathermDriverParameters)driver.DriverParameters;

            using (EtathermDriverParametersForm form = new EtathermDriverParametersForm(param))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // The method returns nothing, so the caller cannot tell whether the dialog was
                    // confirmed.
                    form.GetControls();
                }
            }
        }

        #endregion
    }
}
