/*
 * Implements the driver editor for the Eesa driver, which opens modal dialogs for two things: the
 * hardware address of one communication variable, and the parameters shared by the whole driver.
 * Both edit methods work the same way. If no suitable parameter object is attached, they create a
 * default one and attach it. They then hand that object to a form, and the form writes its values
 * back only when the user confirms with OK.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Eesa.Editor
{
    public class EesaEditor : IDriverEditor
    {
        public EesaEditor()
        {
        }

         #region IDriverEditor Members

        public Guid EditorGUID
        {
            // The editor reports the driver's own GUID, which links this editor to that driver.
            get { return EesaDriver.DriverGUID; }
        }

        public bool SetCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_params,
                                               RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool changed = false;
            // The 'as' cast gives null both when no parameters are attached and when they are of
            // another type, so both cases are replaced by a new default address.
            EesaHWAddress hw_comm_params = (comm_params.CommunicationParameters as EesaHWAddress);
            if (hw_comm_params == null)
            {
                hw_comm_params = new EesaHWAddress();
                // The new address is attached before the dialog opens, so it stays attached even
                // if the user cancels, while the method then returns false.
                comm_params.CommunicationParameters = hw_comm_params;
            }
            using (EesaAddressEditorForm hw_add_dlg = new EesaAddressEditorForm(hw_comm_params))
            {
                DialogResult res = hw_add_dlg.ShowDialog();
                if (res == DialogResult.OK)
                {
                    // The form's values are copied into the address object only on OK, and only
                    // then does the method report a change.
                    hw_add_dlg.GetData();
                    changed = true;
                }
            }
            return changed;
        }

        public bool HasDriverParameters
        {
            get
            {
                // This is always true, so the host always offers driver parameter editing.
                return true;
            }
        }

        public void SetDriverParameter(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new EesaDriverParameters();
            }
            // This direct cast throws InvalidCastException if non-null parameters of another type
            // are attached.
            EesaDriverParameters pm = (EesaDriverParameters)driver.DriverParameters; ;
            using (EesaDriverParametersForm pm_form = new EesaDriverParametersForm(pm))
            {
                DialogResult res = pm_form.ShowDialog();
                if (res == DialogResult.OK)
                {
                    // Nothing is returned, so the caller cannot tell OK from cancel.
                    pm_form.GetControls();
                }
            }

        }
        #endregion

    }
}
