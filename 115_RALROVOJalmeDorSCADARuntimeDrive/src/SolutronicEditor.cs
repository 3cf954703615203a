/*
 * Lets the driver configuration UI edit Solutronic settings. The editor reports the driver's GUID
 * as its own. Each of its two editing calls makes sure a Solutronic parameter object exists, opens
 * a modal form bound to that object, and calls the form's copy-back method only when the user
 * confirms with OK.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic.Editor
{
    public class SolutronicEditor : IDriverEditor
    {
        public SolutronicEditor()
        {
        }

        #region IDriverEditor Members

        /// <summary>
        /// Gets the EditorGUID
        /// </summary>
        public Guid EditorGUID
        {
            get { return SolutronicDriver.DriverGUID; }
        }

        /// <summary>
        /// Set the CommunicationParameters
        /// </summary>
        /// <returns>true if connection changed</returns>
        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, 
                                               IDataUpdatingDriver driver)
        {
            bool retval = false;

            SolutronicHWAddress hwAddress = comm_params.CommunicationParameters as SolutronicHWAddress;
            // The `as` cast gives null both when no parameters exist and when they are of another
            // type. In both cases a default address is created and attached before the dialog
            // opens, so it stays attached even if the user cancels.
            if (hwAddress == null)
            {
                hwAddress = new SolutronicHWAddress();
                comm_params.CommunicationParameters = hwAddress;
            }

            using (SolutronicAddressEditorForm editorForm = new SolutronicAddressEditorForm(hwAddress))
            {
                if (editorForm.ShowDialog() == DialogResult.OK)
                {
                    editorForm.GetData();
                    retval = true;
                }
            }


            // This is true only when the dialog ended with OK. A cancelled dialog yields false,
            // even though a newly created default address may already be attached to comm_params.
            return retval;
        }

        /// <summary>
        /// Gets a value indicating if the driver has driver parameters.
        /// </summary>
        public bool HasDriverParameters
        {
            get { return true; }
        }

        /// <summary>
        /// Sets the driver parameters.
        /// </summary>
        /// <param name="driver"></param>
        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new SolutronicDriverParameters();
            }

            // Only null parameters are replaced with defaults. Parameters of any other type make
            // this cast throw InvalidCastException.
            SolutronicDriverParameters param = (SolutronicDriverParameters)driver.DriverParameters;
            using (SolutronicDriverParametersForm editorForm = new SolutronicDriverParametersForm(param))
            {
                // Nothing is returned here, so callers cannot tell whether the user confirmed or
                // cancelled.
                if (editorForm.ShowDialog() == DialogResult.OK)
                {
                    editorForm.GetControls();
                }
            }
        }

        #endregion
    }
}
